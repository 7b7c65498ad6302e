/*
 * Checks the periodic file cleaning run by the qcms context. For each cache limit it makes one
 * file a day older than the limit and one a day newer, runs the context until the old CNRS folder
 * is gone, and then expects only the old log, the old .his file and that folder to have been
 * deleted. The assembly attribute turns off test parallelization for every test class in the
 * project, so tests sharing ports, the settings file and cache directories run one at a time.
 */
using System;
using System.IO;
using DRAVEVIA.CIU.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ciu.Tests
{
    public class FrameworkTests
    {
        [Fact]
        public void FileCleaningDeletesOnlyWhatIsOlderThanItsLimit()
        {
            var cache = Kit.Settings.Cache;
            var cnrs = Path.GetFullPath(cache.CnrsDictionary);
            // Creates the cache directories; the CNRS folder is created separately from its
            // configured path.
            FileUtils.InitDirectories();
            Directory.CreateDirectory(cnrs);
            // Writes a one-character file and sets its write time the given number of days back,
            // which is the age the cleaner compares with its limit.
            string Make(string directory, string name, int days)
            {
                var file = Path.Combine(directory, name);
                File.WriteAllText(file, "x");
                File.SetLastWriteTime(file, DateTime.Now.AddDays(-days));
                return file;
            }
            var oldLog = Make(FileUtils.LogDirectory, "cleantest-old.log", cache.LogFileCacheDays + 1);
            var newLog = Make(FileUtils.LogDirectory, "cleantest-new.log", cache.LogFileCacheDays - 1);
            var oldHis = Make(FileUtils.CacheDirectory_CMSH, "cleantest-old.his", cache.HisFileCacheDays + 1);
            var newHis = Make(FileUtils.CacheDirectory_CMSL, "cleantest-new.his", cache.HisFileCacheDays - 1);
            // A .txt file past the .his limit in the CMSH directory must survive, so the cleaner
            // there matches .his files only.
            var oldOther = Make(FileUtils.CacheDirectory_CMSH, "cleantest-old.txt", cache.HisFileCacheDays + 1);
            var oldFolder = Path.Combine(cnrs, "cleantest-old");
            Make(Directory.CreateDirectory(oldFolder).FullName, "image.jpg", 0);
            // The folder's time is set after the image is written into it, because writing the
            // file would refresh the folder's own write time.
            Directory.SetLastWriteTime(oldFolder, DateTime.Now.AddDays(-cache.CnrsFileCacheDays - 1));
            var newCnrs = Make(cnrs, "cleantest-new.jpg", cache.CnrsFileCacheDays - 1);

            using (new RunningContext("qcms"))
            {
                // One pass cleans the logs, the .his files and then the CNRS folder.
                Assert.True(Kit.WaitUntil(() => !Directory.Exists(oldFolder)));
            }
            // Checked after the context is disposed; the old folder disappearing shows the
            // cleaning pass reached its last step.
            Assert.False(File.Exists(oldLog));
            Assert.False(File.Exists(oldHis));
            Assert.True(File.Exists(newLog) && File.Exists(newHis) && File.Exists(oldOther) && File.Exists(newCnrs));
            foreach (var file in new[] { newLog, newHis, oldOther, newCnrs })
            {
                File.Delete(file);
            }
        }
    }
}
