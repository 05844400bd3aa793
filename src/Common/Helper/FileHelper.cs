using System.IO;

namespace Common.Helper
{
    public static class FileHelper
    {
        /// <summary>
        /// Copies the files and subfolders of source over destDir, overwriting.
        /// </summary>
        public static void DeepCopy(DirectoryInfo source, string destDir)
        {
            Directory.CreateDirectory(destDir);
            foreach (var file in source.GetFiles())
            {
                file.CopyTo(Path.Combine(destDir, file.Name), true);
            }
            foreach (var dir in source.GetDirectories())
            {
                DeepCopy(dir, Path.Combine(destDir, dir.Name));
            }
        }
    }
}
