// Stand-in for LorsaRix.Common.FileUtil (the maker's shared library): file system helpers used by
// LorsaRix.Licensing.Util.
using System;
using System.IO;

namespace LorsaRix.Common
{
    public static class FileUtil
    {
        /// <summary>
        /// True when a file can be created in the directory; the probe file is removed again.
        /// </summary>
        public static bool Writable(string path)
        {
            if (!Directory.Exists(path))
            {
                return false;
            }
            string probe = Path.Combine(path, Guid.NewGuid().ToString("N") + ".tmp");
            try
            {
                using (new FileStream(probe, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose))
                {
                }
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Directory part of a full file path, without the trailing separator.
        /// </summary>
        public static string ExtractPath(string fullPath)
        {
            return Path.GetDirectoryName(fullPath);
        }
    }
}
