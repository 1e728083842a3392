using System;
using System.IO;
using System.Text;

namespace Neuraview.Tests
{
    /// <summary>
    /// Writes data files in the program's format into a fresh temporary folder.
    /// </summary>
    public sealed class DataFiles : IDisposable
    {
        public string Folder { get; } = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "neuraview-" + Guid.NewGuid())).FullName;

        public string Path(string name) => System.IO.Path.Combine(Folder, name);

        /// <summary>
        /// Header lines, -EndHeader, then the bytes the writer adds.
        /// </summary>
        public string Write(string name, string headerLines, Action<BinaryWriter> records)
        {
            string path = Path(name);
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Encoding.ASCII.GetBytes(headerLines + "-EndHeader\n"));
                records(writer);
            }
            return path;
        }

        /// <summary>
        /// Sampled records: each timestamp with the samples value, value+1, ... for its
        /// subchannels, where value is the timestamp divided by 1000.
        /// </summary>
        public string Sampled(string name, int subchannels, params ulong[] timestamps)
        {
            string header = (subchannels == 1 ? "" : "-Subchannels " + subchannels + "\n") + "-Units uV\n";
            return Write(name, header, w =>
            {
                foreach (ulong ts in timestamps)
                {
                    w.Write(ts);
                    for (int s = 0; s < subchannels; s++)
                        w.Write((short)(ts / 1000 + (ulong)s));
                }
            });
        }

        public string Events(string name, params (ulong ts, ushort ttl, string text)[] events)
        {
            return Write(name, "", w =>
            {
                foreach (var e in events)
                {
                    w.Write(e.ts);
                    w.Write(e.ttl);
                    var text = new byte[128];
                    Encoding.ASCII.GetBytes(e.text).CopyTo(text, 0);
                    w.Write(text);
                }
            });
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
