/*
 * Packs a string or a file into an in-memory zip archive with a single entry, using the strongest
 * compression. It can also read the first entry of such an archive back, either as a UTF-8 string
 * or as a file written under a target folder.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;
using System.Text;

namespace Garvelin.ThunderCloud.Client
{
    public static class TextZipper
    {
        public static byte[] ZipContent(string text, string entryName)
        {
            UTF8Encoding encoding = new UTF8Encoding(false);
            byte[] bytes = encoding.GetBytes(text);
            using (Stream ms = new MemoryStream())
            {
                using (ZipOutputStream zipStream = new ZipOutputStream(ms))
                {
                    // Level 9 gives the smallest output and the slowest compression.
                    zipStream.SetLevel(9);
                    // The entry is stamped with the current local time, whereas ZipFile stamps it
                    // with the file's UTC last write time.
                    ZipEntry entry = new ZipEntry(entryName) { DateTime = DateTime.Now };
                    zipStream.PutNextEntry(entry);
                    zipStream.Write(bytes, 0, bytes.Length);
                    // Finish completes the archive, including the central directory, but leaves ms
                    // open, so the whole archive can still be read back from it below.
                    zipStream.Finish();

                    byte[] output = new byte[ms.Length];
                    // After writing, the stream position is at the end, so without this seek the
                    // Read would return no bytes.
                    ms.Seek(0L, SeekOrigin.Begin);
                    ms.Read(output, 0, output.Length);
                    return output;
                }
        }
        }

        public static byte[] ZipFile(string filename, string entryName)
        {
            // The whole file is held in memory before it is compressed.
            byte[] bytes = File.ReadAllBytes(filename);
            FileInfo fileInfo = new FileInfo(filename);

            using (Stream ms = new MemoryStream())
            {
                using (ZipOutputStream zipStream = new ZipOutputStream(ms))
                {
                    zipStream.SetLevel(9);
                    ZipEntry entry = new ZipEntry(entryName) { DateTime = fileInfo.LastWriteTimeUtc };
                    zipStream.PutNextEntry(entry);
                    zipStream.Write(bytes, 0, bytes.Length);
                    zipStream.Finish();

                    byte[] output = new byte[ms.Length];
                    ms.Seek(0L, SeekOrigin.Begin);
                    ms.Read(output, 0, output.Length);
                    return output;
                }
            }
        }

        /// <summary>
        /// Only the first entry is read, and the buffer is sized from that entry's Size.
        /// </summary>
        public static string UnzipContent(byte[] bytes)
        {
            using (Stream ms = new MemoryStream(bytes))
            {
                using (ZipInputStream zipStream = new ZipInputStream(ms))
                {
                    ZipEntry entry = zipStream.GetNextEntry();
                    byte[] bytesEntry = new byte[entry.Size];
                    // A single Read call must fill the buffer; if it returns fewer bytes than the
                    // entry's Size, the exception reports the count that was actually read.
                    int bytesRead = zipStream.Read(bytesEntry, 0, bytesEntry.Length);
                    if (bytesRead != entry.Size)
                    {
                        throw new Exception("Invalid read: " + bytesRead);
                    }
                    UTF8Encoding encoding = new UTF8Encoding();
                    return encoding.GetString(bytesEntry);
                }
            }
        }

        /// <summary>
        /// Returns true on success; on any failure it returns false with the exception message in
        /// status and does not throw. Only the archive's first entry is extracted.
        /// </summary>
        public static bool UnzipContentToFile(byte[] bytes, string path, out string filenameExtracted, out string status)
        {
            status = "ok";
            bool ok = true;
            filenameExtracted = "";
            try
            {
                using (Stream ms = new MemoryStream(bytes))
                {
                    using (ZipInputStream zipStream = new ZipInputStream(ms))
                    {
                        ZipEntry entry = zipStream.GetNextEntry();
                        // The entry is copied through a 10240-byte buffer in chunks, so its size
                        // does not need to be known in advance.
                        byte[] bytesEntry = new byte[10240];

                        string fileEntryPath = Path.Combine(path, entry.Name);
                        // An empty path resolves against the current directory. A trailing
                        // separator is added so that the prefix test cannot accept a sibling
                        // folder: with base /data/out/, the path /data/out2/x fails the check.
                        string baseFullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
                        if (!baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                        {
                            baseFullPath += Path.DirectorySeparatorChar;
                        }
                        string entryFullPath = Path.GetFullPath(fileEntryPath);
                        // The comparison is ordinal and case-sensitive. An entry name such as ../x
                        // resolves outside the base folder, so it throws, and the catch below
                        // reports it in status.
                        if (!entryFullPath.StartsWith(baseFullPath, StringComparison.Ordinal))
                        {
                            throw new IOException("Entry is outside the target folder: " + entry.Name);
                        }
                        fileEntryPath = entryFullPath;
                        filenameExtracted = entry.Name;

                        // Data goes to a .tmp file first, so the existing target is not touched
                        // unless the write completes.
                        string fileEntryTempPath = fileEntryPath + ".tmp";
                        using (BinaryWriter sw = new BinaryWriter(File.Create(fileEntryTempPath)))
                        {
                            // Read and write in chunks
                            int cnt;
                            while ((cnt = zipStream.Read(bytesEntry, 0, bytesEntry.Length)) > 0)
                            {
                                sw.Write(bytesEntry, 0, cnt);
                            }
                        }

                        // Set last write time
                        File.SetLastWriteTimeUtc(fileEntryTempPath, entry.DateTime);

                        // The existing target is deleted first because File.Move does not
                        // overwrite an existing destination.
                        if (File.Exists(fileEntryPath))
                        {
                            File.Delete(fileEntryPath);
                        }
                        File.Move(fileEntryTempPath, fileEntryPath);
                    }
                }



            }
            catch (Exception ex)
            {
                // If the failure happens after the entry name has been recorded, filenameExtracted
                // still holds that name.
                status = ex.Message;
                ok = false;
            }
            return ok;
        }
    }
}
