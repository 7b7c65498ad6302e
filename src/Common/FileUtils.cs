using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DRAVEVIA.CIU.Common
{
    public static class FileUtils
    {
        public static string AppDirectory => AppContext.BaseDirectory;

        public static string LogDirectory => Path.Combine(AppDirectory, "logs");

        public static string CacheDirectory => Path.Combine(AppDirectory, "cache");

        public static string CacheDirectory_CMSH => Path.Combine(CacheDirectory, "CMSH");

        public static string CacheDirectory_CMSL => Path.Combine(CacheDirectory, "CMSL");

        public static void InitDirectories()
        {
            Directory.CreateDirectory(LogDirectory);
            Directory.CreateDirectory(CacheDirectory_CMSH);
            Directory.CreateDirectory(CacheDirectory_CMSL);
        }

        public static void DeleteFile(string file)
        {
            if (File.Exists(file))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The files of a directory that fit the pattern, oldest name first; none when it doesn't exist.
        /// </summary>
        public static FileInfo[] BrowserFiles(string directory, string pattern)
        {
            if (!Directory.Exists(directory))
            {
                return new FileInfo[0];
            }
            return new DirectoryInfo(directory).GetFiles(pattern)
                .OrderBy(f => f.Name, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// Writes the records one after another, each padded or cut to length bytes.
        /// </summary>
        public static void MessageWrite(string file, byte[][] buffer, ushort length)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var stream = new FileStream(file, FileMode.Create, FileAccess.Write))
            {
                foreach (var message in buffer)
                {
                    var record = new byte[length];
                    Array.Copy(message, record, Math.Min(length, message.Length));
                    stream.Write(record, 0, length);
                }
            }
        }

        /// <summary>
        /// Reads back the records of length bytes; a short tail is left out.
        /// </summary>
        public static List<byte[]> MessageRead(string file, ushort length)
        {
            var data = File.ReadAllBytes(file);
            var result = new List<byte[]>();
            for (var offset = 0; offset + length <= data.Length; offset += length)
            {
                result.Add(data.AsSpan(offset, length).ToArray());
            }
            return result;
        }
    }
}
