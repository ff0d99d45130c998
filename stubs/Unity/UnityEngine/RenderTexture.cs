// Stand-in for UnityEngine.RenderTexture (Unity engine): a sized render target with no GPU memory;
// Create/Release track the created state, and the size can only change while released.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public int depth { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            texWidth = width;
            texHeight = height;
            this.depth = depth;
        }

        public override int width { get => texWidth; set { if (CheckResizable()) texWidth = value; } }
        public override int height { get => texHeight; set { if (CheckResizable()) texHeight = value; } }

        private bool created;

        public bool Create() { created = true; return true; }
        public void Release() { created = false; }
        public bool IsCreated() => created;

        private bool CheckResizable()
        {
            if (!created) return true;
            Debug.LogError("Setting the size of an already created RenderTexture is not supported!");
            return false;
        }
    }
}
