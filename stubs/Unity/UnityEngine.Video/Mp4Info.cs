// Helper of the UnityEngine.Video stand-ins (not a Unity type): reads an MP4's length from the
// moov/mvhd box (versions 0 and 1) and the picture size from the first video trak/tkhd box.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Video
{
    internal sealed class Mp4Info
    {
        public double Length;
        public int Width = 1920, Height = 1080; // used when no track gives a size

        public static bool TryRead(string path, out Mp4Info info, out string error)
        {
            info = null;
            error = null;
            try
            {
                if (string.IsNullOrEmpty(path) || !File.Exists(path)) { error = "Cannot read file " + path + ": not found"; return false; }
                using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                var r = new BinaryReader(fs);
                var result = new Mp4Info();
                bool haveLength = false, haveSize = false;
                foreach (var (type, start, end) in Boxes(r, 0, fs.Length))
                {
                    if (type != "moov") continue;
                    foreach (var (t, s, e) in Boxes(r, start, end))
                    {
                        if (t == "mvhd")
                        {
                            fs.Position = s;
                            int version = r.ReadByte();
                            fs.Position = s + 4 + (version == 1 ? 16 : 8);
                            uint timescale = BE32(r);
                            ulong duration = version == 1 ? BE64(r) : BE32(r);
                            if (timescale == 0) break;
                            result.Length = (double)duration / timescale;
                            haveLength = true;
                        }
                        else if (t == "trak" && !haveSize)
                        {
                            foreach (var (tt, ts, te) in Boxes(r, s, e))
                            {
                                if (tt != "tkhd") continue;
                                fs.Position = ts;
                                int version = r.ReadByte();
                                fs.Position = ts + 4 + (version == 1 ? 84 : 72);
                                int w = (int)(BE32(r) >> 16), h = (int)(BE32(r) >> 16);
                                if (w > 0 && h > 0) { result.Width = w; result.Height = h; haveSize = true; }
                            }
                        }
                    }
                }
                if (!haveLength) { error = "Cannot read file " + path + ": no MP4 movie header (moov/mvhd)"; return false; }
                info = result;
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                error = "Cannot read file " + path + ": " + ex.Message;
                return false;
            }
        }

        // The boxes inside [start, end): their type and payload range.
        private static System.Collections.Generic.IEnumerable<(string, long, long)> Boxes(BinaryReader r, long start, long end)
        {
            var fs = r.BaseStream;
            long pos = start;
            while (pos + 8 <= end)
            {
                fs.Position = pos;
                ulong size = BE32(r);
                string type = Encoding.ASCII.GetString(r.ReadBytes(4));
                long header = 8;
                if (size == 1) { size = BE64(r); header = 16; }
                else if (size == 0) size = (ulong)(end - pos);
                if (size < (ulong)header || pos + (long)size > end) yield break;
                yield return (type, pos + header, pos + (long)size);
                pos += (long)size;
            }
        }

        private static uint BE32(BinaryReader r) { var b = r.ReadBytes(4); if (b.Length < 4) throw new IOException("truncated box"); return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]); }
        private static ulong BE64(BinaryReader r) => (ulong)BE32(r) << 32 | BE32(r);
    }
}
