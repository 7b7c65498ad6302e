/*
 * Stores byte messages in timestamped .his files and reads them back one file at a time through
 * FileUtils. For writing, the live ids CMSH and CMSL each select a cache directory and a length
 * value. For reading, the matching _HIS ids select the same pairs, so what one stream writes is
 * read with the same length. Any other id throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DRAVEVIA.CIU.Common;

namespace DRAVEVIA.CIU.Contexts
{
    internal class Historian
    {
        public const string FILE_EXTENSION_HIS = ".his";

        private Historian()
        {
        }

        /// <summary>
        /// One shared instance, created on first access through the Lazy field at the end of the
        /// class.
        /// </summary>
        public static Historian Instance
        {
            get { return lazy.Value; }
        }

        public void Delete(string file)
        {
            FileUtils.DeleteFile(file);
        }

        public void MessageWrite(string publisher, byte[][] buffer)
        {
            if (string.Equals(publisher, Publisher.PUBLISHER_CMSH, StringComparison.Ordinal))
            {
                MessageWrite(FileUtils.CacheDirectory_CMSH, 1240, buffer);
                return;
            }

            if (string.Equals(publisher, Publisher.PUBLISHER_CMSL, StringComparison.Ordinal))
            {
                MessageWrite(FileUtils.CacheDirectory_CMSL, 5640, buffer);
                return;
            }

            throw new NotSupportedException($"Not support historian of message {publisher}.");
        }

        public List<byte[]> MessageRead(string publisher, out string file)
        {
            if (string.Equals(publisher, Publisher.PUBLISHER_CMSH_HIS, StringComparison.Ordinal))
            {
                return MessageRead(FileUtils.CacheDirectory_CMSH, 1240, out file);
            }

            if (string.Equals(publisher, Publisher.PUBLISHER_CMSL_HIS, StringComparison.Ordinal))
            {
                return MessageRead(FileUtils.CacheDirectory_CMSL, 5640, out file);
            }

            throw new NotSupportedException($"Not support historian of message {publisher}.");
        }

        /// <summary>
        /// The file name is the local time to ten-thousandths of a second plus .his.
        /// </summary>
        private void MessageWrite(string directory, ushort length, byte[][] buffer)
        {
            var fileName = Path.Combine(
                directory,
                $"{DateTime.Now:yyyyMMddHHmmssffff}{FILE_EXTENSION_HIS}");
            FileUtils.MessageWrite(fileName, buffer, length);
        }

        /// <summary>
        /// Picks whichever file FileUtils.BrowserFiles lists first. When there is none, file is set
        /// to an empty string and null is returned, which callers treat as nothing to load.
        /// </summary>
        private List<byte[]> MessageRead(string directory, ushort length, out string file)
        {
            var list = FileUtils.BrowserFiles(directory, $"*{FILE_EXTENSION_HIS}");
            if (list.Length == 0)
            {
                file = String.Empty;
                return null;
            }

            file = list[0].FullName;
            return FileUtils.MessageRead(file, length);
        }

        private static readonly Lazy<Historian> lazy = new Lazy<Historian>(() => { return new Historian(); });
    }
}
