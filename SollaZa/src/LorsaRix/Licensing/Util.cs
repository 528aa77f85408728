namespace LorsaRix.Licensing
{
    using System;
    using System.IO;

    using System.Security.Cryptography;

    using LorsaRix.Common;

    internal static class Util
    {
        /// <summary>
        /// Returns the program application directory.
        /// </summary>
        public static string GetCurrentDirectory()
        {
            // AppDomain base directory already ends with a separator in usual cases; PathSlash
            // keeps callers from getting a doubled slash either way.
            return Util.PathSlash(AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>
        /// Appends a path slash if needed.
        /// </summary>
        public static string PathSlash(string path)
        {
            string ch = Convert.ToString(Path.DirectorySeparatorChar);

            // An empty path is returned unchanged rather than turned into a bare separator, which
            // would point at the drive root.
            if (path.Length == 0)
            {
                return path;
            }
            else if (path.EndsWith(ch))
            {
                return path;
            }
            else
            {
                return path + ch;
            }
        }

        /// <summary>
        /// Determines if the specified directory is writable.
        /// </summary>
        public static bool Writable(string path)
        {
           return LorsaRix.Common.FileUtil.Writable(path);
        }

        /// <summary>
        /// Converts an object into a date value.
        /// </summary>
        public static DateTime cDate(object value)
        {
            return ConvertUtil.cDate(value);
        }

        /// <summary>
        /// Converts an object to an int through ConvertUtil.
        /// </summary>
        public static int cInt(object value)
        {
            return ConvertUtil.cInt(value);
        }

        /// <summary>
        /// Returns the directory part of a full file path through FileUtil.
        /// </summary>
        public static string ExtractPath(string fullPath)
        {
            return FileUtil.ExtractPath(fullPath);
        }
    }
}
