// Stand-in for UnityEngine.Canvas (Unity UI module): the root of a UI; there is no renderer, so
// ForceUpdateCanvases has nothing to do.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases() { }
    }
}
