// Stand-in for UnityEngine.Video.VideoClip (Unity engine): an imported video asset; here made from a
// file path (the constructor stands in for the import), with the MP4's length and picture size.
namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        public string originalPath { get; private set; } = "";
        public double length { get; private set; }
        public double frameRate => 30;
        public ulong frameCount => (ulong)System.Math.Round(length * frameRate);
        public uint width { get; private set; }
        public uint height { get; private set; }

        public VideoClip() { }

        public VideoClip(string path)
        {
            originalPath = path ?? "";
            name = System.IO.Path.GetFileNameWithoutExtension(originalPath);
            if (Mp4Info.TryRead(originalPath, out var info, out _))
            {
                length = info.Length;
                width = (uint)info.Width;
                height = (uint)info.Height;
            }
        }
    }
}
