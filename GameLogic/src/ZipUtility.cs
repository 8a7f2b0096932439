/*
 * Reads and writes zip archives with SharpZipLib. UnzipRecording expands the first file of an
 * in-memory archive into a memory stream. CreateZip packs a list of files into one archive on
 * disk.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace GameLogic
{
    public static class ZipUtility
    {
        /// <summary>
        /// The static constructor runs before any member is used, so this code page setting applies
        /// to every archive read or written here.
        /// </summary>
        static ZipUtility()
        {
            ZipConstants.DefaultCodePage = 0;
        }

        private static void CreateDirectoryIfNecessary(string dir)
        {
        }

        /// <summary>
        /// Returns a stream positioned at the start of the first file entry's contents, or null
        /// when the archive holds no files; the caller owns the returned stream, and later entries
        /// are ignored.
        /// </summary>
        public static Stream UnzipRecording(byte[] zipBytes)
        {
            Stream outputStream = null;
            ZipFile zf = null;
            try
            {
                using (MemoryStream recordingStream = new MemoryStream(zipBytes))
                {
                    zf = new ZipFile(recordingStream);
                    foreach (ZipEntry zipEntry in zf)
                    {
                        if (!zipEntry.IsFile)
                        {
                            continue;           // Ignore directories
                        }
                        String entryFileName = zipEntry.Name;

                        MemoryStream decompressedStream = new MemoryStream();
                        Stream zipStream = zf.GetInputStream(zipEntry);

                        byte[] buffer = new byte[4096];     // 4K is optimum for streaming
                        StreamUtils.Copy(zipStream, decompressedStream, buffer);

                        // Rewound so the caller reads from the beginning.
                        decompressedStream.Seek(0, System.IO.SeekOrigin.Begin);

                        outputStream = decompressedStream;
                        break;      // only the first file found inside for now
                    }
                }
            }
            finally
            {
                if (zf != null)
                {
                    // Closing the archive also closes recordingStream; the decompressed stream is
                    // separate and stays open.
                    zf.IsStreamOwner = true; // Makes close also shut the underlying stream
                    zf.Close(); // Ensure we release resources
                }
            }

            return outputStream;
        }

        public static void CreateZip(string outputPath, FileInfo[] fileInfoList)
        {
            ZipOutputStream outputStream = new ZipOutputStream(File.Create(outputPath));
            outputStream.SetLevel(3); // optimal balance between compression & processing

            for (int i = 0; i < fileInfoList.Length; i++)
            {
                FileInfo fileInfo = fileInfoList[i];

                // Each entry takes only the file name, without its directory.
                ZipEntry entry = new ZipEntry(ZipEntry.CleanName(fileInfo.Name));
                entry.DateTime = fileInfo.LastWriteTime;

                // Size and date come from the file on disk before its bytes are copied.
                entry.Size = fileInfo.Length;
                outputStream.PutNextEntry(entry);

                byte[] buffer = new byte[4096];          // Zip the file in buffered chunks - the examples used 4K buffers
                using (FileStream inputStream = File.OpenRead(fileInfo.FullName))
                {
                    StreamUtils.Copy(inputStream, outputStream, buffer);
                }

                outputStream.CloseEntry();
            }

            // Closing finishes the archive and, because of IsStreamOwner, also closes the file
            // created above.
            outputStream.IsStreamOwner = true;      // Makes close also shut the underlying stream
            outputStream.Close();
        }
    }
}
