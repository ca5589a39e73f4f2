/*
 * Checks the map file's two storage layers. The zip helper writes named entries and reads them
 * back one at a time, all at once, or as a chosen subset. ByteArrayWriter values come back through
 * ByteArrayReader when they are read in the same order they were written.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using VoxelTerrainCore;
using VoxelTerrainCore.Utils;
using Xunit;

namespace VoxelTerrainCore.Tests
{
    // The map file's building blocks: the zip container and the binary reader and writer.
    public class FormatTests
    {
        /// <summary>
        /// Wraps a string's UTF-8 bytes as the stream of a zip entry.
        /// </summary>
        static MemoryStream Text(string s) => new MemoryStream(Encoding.UTF8.GetBytes(s));

        [Fact]
        public void ZipKeepsEveryEntryAndFindsThemByName()
        {
            // A random temp name with the map file extension; the finally block deletes it
            // whatever happens.
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".NewVoxelTerra");
            try
            {
                // A short entry and a 5000-byte one, so entries of different sizes are both read
                // back whole.
                ZipUtils.Zip(file, new List<ZipUtils.ZipEntryData> {
                    new ZipUtils.ZipEntryData { entryName = "VoxelMapInfo", ms = Text("first") },
                    new ZipUtils.ZipEntryData { entryName = "AreaWaterInfo", ms = Text(new string('w', 5000)) },
                });

                Assert.Equal("first", Encoding.UTF8.GetString(ZipUtils.ExtractZip(file, "VoxelMapInfo").ToArray()));
                // Asking for an absent entry returns null rather than throwing.
                Assert.Null(ZipUtils.ExtractZip(file, "missing"));
                using (var fs = File.OpenRead(file))
                {
                    var all = ZipUtils.ExtractZipAllOutBytes(fs);
                    Assert.Equal(2, all.Count);
                    Assert.Equal(5000, all["AreaWaterInfo"].Length);
                }
                using (var fs = File.OpenRead(file))
                {
                    // Only the requested names are returned, so the result holds the one water
                    // entry.
                    var some = ZipUtils.ExtractZip(fs, new HashSet<string> { "AreaWaterInfo" });
                    Assert.Single(some);
                    Assert.Equal(new string('w', 5000), Encoding.UTF8.GetString(some["AreaWaterInfo"].ToArray()));
                }
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void ReaderReadsWhatTheWriterWrote()
        {
            // Append and Write use different encodings, so each value must be read back with the
            // matching Get or Read call, in order. IsEnd confirms that nothing was left unread.
            var w = new ByteArrayWriter();
            w.Append(7);
            w.Append("地形 terrain");
            w.Append(1.5f);
            w.Append(true);
            w.Append(new byte[] { 1, 2, 3 });
            w.Append(ulong.MaxValue);
            w.Write("binary writer string");
            w.Write(42u);

            var r = new ByteArrayReader(w.ToArray());
            Assert.Equal(7, r.GetInt());
            Assert.Equal("地形 terrain", r.GetString());
            Assert.Equal(1.5f, r.GetFloat());
            Assert.True(r.GetBool());
            Assert.Equal(new byte[] { 1, 2, 3 }, r.GetByteArray());
            Assert.Equal(ulong.MaxValue, r.GetUlong());
            Assert.Equal("binary writer string", r.ReadString());
            Assert.Equal(42u, r.ReadUInt32());
            Assert.True(r.IsEnd());
        }
    }
}
