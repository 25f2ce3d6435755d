using System.IO;

namespace HP.SupportFramework.Common.Security
{
    public static class JunctionPoint
    {
        /// <summary>
        /// True when the path exists and is a junction or other reparse point (a symbolic link under Mono).
        /// </summary>
        public static bool Exists(string path)
        {
            if (!File.Exists(path) && !Directory.Exists(path))
            {
                return false;
            }
            return (File.GetAttributes(path) & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
        }
    }
}
