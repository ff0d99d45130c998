// Stand-in for UnityEngine.GUIUtility (Unity engine): only the clipboard, kept in this process.
namespace UnityEngine
{
    public class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
