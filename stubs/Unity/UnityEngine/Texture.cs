// Stand-in for UnityEngine.Texture (Unity engine): base of textures; a size, no GPU data.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        protected int texWidth, texHeight;

        protected Texture() { }

        // As in Unity: only RenderTexture lets the size be set.
        public virtual int width { get => texWidth; set => throw new NotSupportedException("Texture.width cannot be set on " + GetType().Name); }
        public virtual int height { get => texHeight; set => throw new NotSupportedException("Texture.height cannot be set on " + GetType().Name); }
    }
}
