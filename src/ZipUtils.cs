/*
 * Writes MemoryStream contents into zip files and reads named entries back out of zip streams or
 * files with SharpZipLib. Entries are matched by exact name and read sequentially with
 * ZipInputStream, so each extract call scans the archive from the start. Methods with a catch
 * block return null on any failure, discarding partial results, while the using-based ones let
 * exceptions reach the caller. Every byte-array variant sets the static ZipStrings.CodePage to
 * UTF-8, and that setting stays in force for later SharpZipLib calls in the process.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace VoxelTerrainCore
{

    public class ZipUtils
    {
        /// <summary>
        /// Pairs the bytes to store with the entry's path inside the archive; the whole buffer of
        /// ms is written regardless of its Position.
        /// </summary>
        public struct ZipEntryData
        {
            public MemoryStream ms;
            public string entryName;
        }

        /// <summary>
        /// Creates or overwrites zipFile and writes one entry per item in list order; duplicate
        /// names are not checked, and exceptions propagate after the cleanup below.
        /// </summary>
        public static void Zip(string zipFile, List<ZipEntryData> entryDatas)
        {
            ZipOutputStream zipStream = null;
            FileStream fileStreamOut = null;
            ZipEntry entry = null;
            try
            {
                fileStreamOut = File.Create(zipFile);
                zipStream = new ZipOutputStream(fileStreamOut);
                foreach (var entryData in entryDatas)
                {
                    entry = new ZipEntry(entryData.entryName);
                    zipStream.PutNextEntry(entry);
                    // ToArray copies the full contents, so the stream's Position has no effect on
                    // what is stored.
                    zipStream.Write(entryData.ms.ToArray(), 0, (int)entryData.ms.Length);
                }
            }
            finally
            {
                try
                {
                    if (zipStream != null)
                    {
                        // Finish writes the archive's central directory, without which the file is
                        // not a readable zip; the nested finally still closes the file stream if
                        // Finish or Close throws.
                        zipStream.Finish();
                        zipStream.Close();
                    }
                }
                finally
                {
                    if (entry != null)
                    {
                        entry = null;
                    }

                    if (fileStreamOut != null)
                    {
                        fileStreamOut.Close();
                        fileStreamOut.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Single-entry form of the list overload, with the same cleanup and error behaviour.
        /// </summary>
        public static void Zip(MemoryStream ms, string zipFile, string entryName)
        {
            ZipOutputStream zipStream = null;
            FileStream fileStreamOut = null;
            ZipEntry entry = null;
            try
            {
                fileStreamOut = File.Create(zipFile);
                zipStream = new ZipOutputStream(fileStreamOut);
                entry = new ZipEntry(entryName);
                zipStream.PutNextEntry(entry);

                zipStream.Write(ms.ToArray(), 0, (int)ms.Length);
            }
            finally
            {
                try
                {
                    if (zipStream != null)
                    {
                        zipStream.Finish();
                        zipStream.Close();
                    }
                }
                finally
                {
                    if (entry != null)
                    {
                        entry = null;
                    }

                    if (fileStreamOut != null)
                    {
                        fileStreamOut.Close();
                        fileStreamOut.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the name is absent or on any error. If the name appears twice, the
        /// later entry replaces the earlier stream. The returned stream's Position is at its end,
        /// so callers must reset it before reading.
        /// </summary>
        public static MemoryStream ExtractZip(Stream stream, string entryName)
        {
            ZipInputStream zipStream = null;
            ZipEntry entry = null;
            MemoryStream ms = null;
            try
            {
                zipStream = new ZipInputStream(stream);
                while ((entry = zipStream.GetNextEntry()) != null)
                {
                    if (entry.Name == entryName)
                    {
                        ms = new MemoryStream();
                        int size = 2048;
                        byte[] data = new byte[size];
                        while (true)
                        {
                            // Read returns 0 at the end of the current entry, not of the whole
                            // archive, which ends this copy loop.
                            size = zipStream.Read(data, 0, data.Length);
                            if (size > 0)
                            {
                                ms.Write(data, 0, size);
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
                //已打开的文件不进行解压
                return null;
            }
            finally
            {
                if (zipStream != null)
                {
                    zipStream.Close();
                    zipStream.Dispose();
                }

                if (entry != null)
                {
                    entry = null;
                }
            }
            return ms;
        }

        /// <summary>
        /// Fills data by advancing the offset until Read returns 0; e.g. a 5000-byte array might
        /// take reads of 3000 and 2000, then a zero-count read returns 0 and ends the loop.
        /// </summary>
        static void ReadEntryBytes(ZipInputStream zipStream, byte[] data)
        {
            int len = 0;
            int read = 0;
            do
            {
                read = zipStream.Read(data, len, data.Length - len);
                len += read;
            } while (read > 0);
        }

        /// <summary>
        /// Sizes the array from entry.Size in the entry header. Scanning continues after a match,
        /// so a later entry with the same name wins; returns null if the name is absent.
        /// </summary>
        public static byte[] ExtractZipOutBytes(Stream stream, string entryName)
        {
            byte[] data = null;
            ZipStrings.CodePage = Encoding.UTF8.CodePage;
            using (ZipInputStream zipStream = new ZipInputStream(stream))
            {
                ZipEntry entry = null;
                while ((entry = zipStream.GetNextEntry()) != null)
                {
                    if (entry.Name == entryName)
                    {
                        data = new byte[entry.Size];
                        ReadEntryBytes(zipStream, data);
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Collects each entry whose name is in the set; requested names not found are simply
        /// missing from the dictionary, and any failure returns null instead of partial results.
        /// </summary>
        public static Dictionary<string, MemoryStream> ExtractZip(Stream stream, HashSet<string> entryName)
        {
            ZipInputStream zipStream = null;
            ZipEntry entry = null;
            Dictionary<string, MemoryStream> entryExtractDatas = new Dictionary<string, MemoryStream>();
            MemoryStream ms = null;
            try
            {
                zipStream = new ZipInputStream(stream);
                while ((entry = zipStream.GetNextEntry()) != null)
                {
                    if (entryName.Contains(entry.Name))
                    {
                        ms = new MemoryStream();
                        int size = 2048;
                        byte[] data = new byte[size];
                        while (true)
                        {
                            size = zipStream.Read(data, 0, data.Length);
                            if (size > 0)
                            {
                                ms.Write(data, 0, size);
                            }
                            else
                            {
                                break;
                            }
                        }
                        // Each stream is left positioned at its end, as in the single-entry
                        // overload.
                        entryExtractDatas[entry.Name] = ms;
                    }
                }
            }
            catch
            {
                //已打开的文件不进行解压
                return null;
            }
            finally
            {
                if (zipStream != null)
                {
                    zipStream.Close();
                    zipStream.Dispose();
                }

                if (entry != null)
                {
                    entry = null;
                }
            }
            return entryExtractDatas;
        }

        /// <summary>
        /// Reads every entry, directory entries included, into a dictionary keyed by entry name;
        /// each array is sized from the stream's Length read after GetNextEntry.
        /// </summary>
        public static Dictionary<string, byte[]> ExtractZipAllOutBytes(Stream stream)
        {
            ZipInputStream zipStream = null;
            ZipEntry entry = null;
            Dictionary<string, byte[]> entryExtractDatas = new Dictionary<string, byte[]>();
            byte[] contentBytes = null;
            try
            {
                ZipStrings.CodePage = Encoding.UTF8.CodePage;
                zipStream = new ZipInputStream(stream);
                while ((entry = zipStream.GetNextEntry()) != null)
                {
                    contentBytes = new byte[zipStream.Length];
                    ReadEntryBytes(zipStream, contentBytes);
                    entryExtractDatas[entry.Name] = contentBytes;
                }
            }
            catch
            {
                //已打开的文件不进行解压
                return null;
            }
            finally
            {
                if (zipStream != null)
                {
                    zipStream.Close();
                    zipStream.Dispose();
                }

                if (entry != null)
                {
                    entry = null;
                }
            }
            return entryExtractDatas;
        }

        /// <summary>
        /// Same filtering as the dictionary ExtractZip but returning byte arrays and without a
        /// catch, so errors propagate while using still disposes the zip stream.
        /// </summary>
        public static Dictionary<string, byte[]> ExtractZipOutBytes(Stream stream, HashSet<string> entryName)
        {
            Dictionary<string, byte[]> entryExtractDatas = new Dictionary<string, byte[]>();
            ZipStrings.CodePage = Encoding.UTF8.CodePage;
            using (ZipInputStream zipStream = new ZipInputStream(stream))
            {
                ZipEntry entry = null;
                while ((entry = zipStream.GetNextEntry()) != null)
                {
                    if (entryName.Contains(entry.Name))
                    {
                        byte[] contentBytes = new byte[zipStream.Length];
                        ReadEntryBytes(zipStream, contentBytes);
                        entryExtractDatas[entry.Name] = contentBytes;
                    }
                }
            }
            return entryExtractDatas;
        }

        /// <summary>
        /// File-path form of the stream overload; a failure opening the file also returns null.
        /// </summary>
        public static MemoryStream ExtractZip(string zipFile, string entryName)
        {
            FileStream fileStreamIn = null;
            ZipInputStream zipStream = null;
            ZipEntry entry = null;
            MemoryStream ms = null;
            try
            {
                zipStream = new ZipInputStream(File.OpenRead(zipFile));
                while ((entry = zipStream.GetNextEntry()) != null)
                {
                    if (entry.Name == entryName)
                    {
                        ms = new MemoryStream();
                        int size = 2048;
                        byte[] data = new byte[size];
                        while (true)
                        {
                            size = zipStream.Read(data, 0, data.Length);
                            if (size > 0)
                            {
                                ms.Write(data, 0, size);
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
                //已打开的文件不进行解压
                return null;
            }
            finally
            {
                if (fileStreamIn != null)
                {
                    fileStreamIn.Close();
                    fileStreamIn.Dispose();
                }
                if (zipStream != null)
                {
                    zipStream.Close();
                    zipStream.Dispose();
                }

                if (entry != null)
                {
                    entry = null;
                }
            }
            return ms;
        }

        /// <summary>
        /// Unlike the stream overload, stops at the first matching entry.
        /// </summary>
        public static byte[] ExtractZipOutBytes(string zipFile, string entryName)
        {
            byte[] data = null;
            ZipStrings.CodePage = Encoding.UTF8.CodePage;
            using (ZipInputStream zipStream = new ZipInputStream(File.OpenRead(zipFile)))
            {
                ZipEntry entry = null;
                while ((entry = zipStream.GetNextEntry()) != null)
                {
                    if (entry.Name == entryName)
                    {
                        data = new byte[entry.Size];
                        ReadEntryBytes(zipStream, data);
                        break;
                    }
                }
            }
            return data;
        }
    }
}
