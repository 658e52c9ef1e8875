// Stand-in for the blog's web API: the images (PNG) and podcast media (WAV) it serves, computed on request.
using System.IO.Compression;
using System.Text;

namespace LandeVel.Api
{
    public static class Media
    {
        /// <summary>A 160x90 striped PNG whose colour comes from the name.</summary>
        public static byte[] Png(string name)
        {
            const int w = 160, h = 90;
            var seed = Fnv(name);
            byte r = (byte)(seed >> 16), g = (byte)(seed >> 8), b = (byte)seed;
            var raw = new byte[h * (w * 3 + 1)];
            for (int y = 0, i = 0; y < h; y++)
            {
                raw[i++] = 0;
                for (var x = 0; x < w; x++)
                {
                    var light = (x + y) % 40 < 20;
                    raw[i++] = light ? (byte)(r / 2 + 128) : r;
                    raw[i++] = light ? (byte)(g / 2 + 128) : g;
                    raw[i++] = light ? (byte)(b / 2 + 128) : b;
                }
            }
            using var zipped = new MemoryStream();
            using (var z = new ZLibStream(zipped, CompressionLevel.Optimal))
                z.Write(raw);
            var header = new byte[13];
            BigEndian(header, 0, w);
            BigEndian(header, 4, h);
            header[8] = 8;
            header[9] = 2;
            using var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", zipped.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        /// <summary>PCM 8 kHz mono 16-bit: a soft tone of the given length, its pitch from the name.</summary>
        public static byte[] Wav(string name, int seconds)
        {
            const int rate = 8000;
            var samples = rate * seconds;
            var freq = 330 + Fnv(name) % 5 * 55;
            using var ms = new MemoryStream();
            using var bw = new BinaryWriter(ms);
            bw.Write(Encoding.ASCII.GetBytes("RIFF"));
            bw.Write(36 + samples * 2);
            bw.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            bw.Write(16);
            bw.Write((short)1);
            bw.Write((short)1);
            bw.Write(rate);
            bw.Write(rate * 2);
            bw.Write((short)2);
            bw.Write((short)16);
            bw.Write(Encoding.ASCII.GetBytes("data"));
            bw.Write(samples * 2);
            for (var i = 0; i < samples; i++)
                bw.Write((short)(6000 * Math.Sin(2 * Math.PI * freq * i / rate)));
            bw.Flush();
            return ms.ToArray();
        }

        static uint Fnv(string s)
        {
            var hash = 2166136261;
            foreach (var c in s)
                hash = (hash ^ c) * 16777619;
            return hash;
        }

        static void BigEndian(byte[] buffer, int offset, int value)
        {
            for (var k = 0; k < 4; k++)
                buffer[offset + k] = (byte)(value >> (24 - 8 * k));
        }

        static void Chunk(Stream output, string type, byte[] data)
        {
            var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            var crc = ~0u;
            foreach (var x in body)
            {
                crc ^= x;
                for (var k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            var word = new byte[4];
            BigEndian(word, 0, data.Length);
            output.Write(word);
            output.Write(body);
            BigEndian(word, 0, (int)~crc);
            output.Write(word);
        }
    }
}
