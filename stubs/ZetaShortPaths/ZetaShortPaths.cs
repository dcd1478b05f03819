/*
 * Stand-in for the ZetaShortPaths library, which no registry serves here. It holds only the
 * members that CompressHeterogeneousInfos and ZipEventSink call, and does their path and file work
 * with System.IO.
 */
using System;
using System.IO;
using System.Threading;

namespace ZetaShortPaths
{
    public static class ZspPathHelper
    {
        public static string Combine(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }

        public static string GetFileNameFromFilePath(string filePath)
        {
            return Path.GetFileName(filePath);
        }

        public static string GetNameWithExtension(string path)
        {
            return Path.GetFileName(path);
        }

        /// <summary>
        /// The path from the folder to the file, with ".." for each folder of the base that the
        /// file does not lie in.
        /// </summary>
        public static string GetRelativePath(string baseFolderPath, string filePath)
        {
            string[] from = Path.GetFullPath(baseFolderPath).TrimEnd(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);
            string[] to = Path.GetFullPath(filePath).Split(Path.DirectorySeparatorChar);

            int common = 0;
            while (common < from.Length && common < to.Length && from[common] == to[common])
            {
                common++;
            }

            string result = string.Empty;
            for (int i = common; i < from.Length; i++)
            {
                result = Path.Combine(result, "..");
            }
            for (int i = common; i < to.Length; i++)
            {
                result = Path.Combine(result, to[i]);
            }
            return result;
        }

        public static ZspSplittedPath SplitPath(string path)
        {
            return new ZspSplittedPath(path);
        }
    }

    /// <summary>
    /// A path taken apart into its root (drive or share) and the rest.
    /// </summary>
    public sealed class ZspSplittedPath
    {
        public ZspSplittedPath(string path)
        {
            string root = Path.GetPathRoot(path) ?? string.Empty;
            string drive = root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            DirectoryAndNameWithExtension = path.Substring(drive.Length);
        }

        /// <summary>
        /// The folders and the file name with its extension, without drive or share.
        /// </summary>
        public string DirectoryAndNameWithExtension { get; }
    }

    public static class ZspIOHelper
    {
        public static FileInfo[] GetFiles(string folderPath, string pattern)
        {
            return new DirectoryInfo(folderPath).GetFiles(pattern, SearchOption.TopDirectoryOnly);
        }

        public static DirectoryInfo[] GetDirectories(string folderPath, string pattern)
        {
            return new DirectoryInfo(folderPath).GetDirectories(pattern, SearchOption.TopDirectoryOnly);
        }
    }

    public sealed class ZspSimpleFileAccessProtectorInformation
    {
        /// <summary>
        /// Whether failed file access is retried at all.
        /// </summary>
        public bool Use { get; set; } = true;

        public int RetryCount { get; set; } = 3;

        public TimeSpan SleepDelay { get; set; } = TimeSpan.FromMilliseconds(200);
    }

    public static class ZspSimpleFileAccessProtector
    {
        /// <summary>
        /// Runs the action; with Use set, an IOException or UnauthorizedAccessException is retried
        /// after a pause until RetryCount retries are spent, and then thrown.
        /// </summary>
        public static void Protect(Action action, ZspSimpleFileAccessProtectorInformation info = null)
        {
            info = info ?? new ZspSimpleFileAccessProtectorInformation();
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (Exception x) when ((x is IOException || x is UnauthorizedAccessException) && info.Use && attempt < info.RetryCount)
                {
                    Thread.Sleep(info.SleepDelay);
                }
            }
        }
    }
}
