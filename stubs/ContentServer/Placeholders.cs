// Stand-in for the content and sign-in server's generated media: the blank thumbnail PNG and the seed video's MP4 header.
using System.Buffers.Binary;
using System.IO.Compression;
using System.Text;

namespace ContentServer;

public static class Placeholders
{
    /// <summary>A valid PNG of the given size, every pixel the same grey (RGB, 8 bits).</summary>
    public static byte[] BlankPng(int width = 64, int height = 36, byte grey = 0xC8)
    {
        var raw = new byte[height * (1 + width * 3)];
        for (var y = 0; y < height; y++)
            Array.Fill(raw, grey, y * (1 + width * 3) + 1, width * 3); // filter byte 0 then the row
        using var zipped = new MemoryStream();
        using (var z = new ZLibStream(zipped, CompressionLevel.Optimal, true)) z.Write(raw);
        var ihdr = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(ihdr, width);
        BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), height);
        ihdr[8] = 8; ihdr[9] = 2; // 8 bits, truecolour
        using var png = new MemoryStream();
        png.Write([0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A]);
        Chunk(png, "IHDR", ihdr);
        Chunk(png, "IDAT", zipped.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    static void Chunk(Stream s, string type, byte[] data)
    {
        var buf = new byte[12 + data.Length];
        BinaryPrimitives.WriteInt32BigEndian(buf, data.Length);
        Encoding.ASCII.GetBytes(type, buf.AsSpan(4));
        data.CopyTo(buf, 8);
        BinaryPrimitives.WriteUInt32BigEndian(buf.AsSpan(8 + data.Length), Crc32(buf.AsSpan(4, 4 + data.Length)));
        s.Write(buf);
    }

    static uint Crc32(ReadOnlySpan<byte> data)
    {
        var c = 0xFFFFFFFFu;
        foreach (var b in data)
        {
            c ^= b;
            for (var k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
        }
        return ~c;
    }

    /// <summary>An MP4 with only ftyp and moov/mvhd boxes (no tracks): enough for a player to read its duration.</summary>
    public static byte[] TinyMp4(int seconds = 10)
    {
        var b = new byte[20 + 8 + 108];
        void Box(int at, int size, string type) { BinaryPrimitives.WriteInt32BigEndian(b.AsSpan(at), size); Encoding.ASCII.GetBytes(type, b.AsSpan(at + 4)); }
        Box(0, 20, "ftyp"); Encoding.ASCII.GetBytes("isom", b.AsSpan(8)); BinaryPrimitives.WriteInt32BigEndian(b.AsSpan(12), 0x200); Encoding.ASCII.GetBytes("isom", b.AsSpan(16));
        Box(20, 116, "moov");
        Box(28, 108, "mvhd"); // version 0, flags 0, creation and modification time 0
        var m = 36;
        BinaryPrimitives.WriteInt32BigEndian(b.AsSpan(m + 12), 1000);            // timescale
        BinaryPrimitives.WriteInt32BigEndian(b.AsSpan(m + 16), seconds * 1000);  // duration
        BinaryPrimitives.WriteInt32BigEndian(b.AsSpan(m + 20), 0x00010000);      // rate 1.0
        BinaryPrimitives.WriteInt16BigEndian(b.AsSpan(m + 24), 0x0100);          // volume 1.0
        int[] matrix = [0x10000, 0, 0, 0, 0x10000, 0, 0, 0, 0x40000000];
        for (var i = 0; i < 9; i++) BinaryPrimitives.WriteInt32BigEndian(b.AsSpan(m + 36 + i * 4), matrix[i]);
        BinaryPrimitives.WriteInt32BigEndian(b.AsSpan(m + 96), 1);               // next track id
        return b;
    }
}
