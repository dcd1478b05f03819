/*
 * File and folder operations that tolerate what is already gone and read-only files.
 */
using System.IO;

namespace VelneLio.CommonRuntime.IO
{
    public static class SafeFileOperations
    {
        /// <summary>
        /// Deletes the file, read-only or not; a missing file is no error.
        /// </summary>
        public static void SafeDeleteFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                File.SetAttributes(filePath, FileAttributes.Normal);
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Moves the file, making the target's folder where it is missing; a missing source is no
        /// error.
        /// </summary>
        public static void SafeMoveFile(string sourceFilePath, string targetFilePath)
        {
            if (File.Exists(sourceFilePath))
            {
                string folder = Path.GetDirectoryName(targetFilePath);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                File.Move(sourceFilePath, targetFilePath);
            }
        }

        /// <summary>
        /// Deletes the folder with all it holds; a missing folder is no error.
        /// </summary>
        public static void SafeDeleteDirectory(string folderPath)
        {
            if (Directory.Exists(folderPath))
            {
                foreach (string file in Directory.GetFiles(folderPath, "*", SearchOption.AllDirectories))
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                }
                Directory.Delete(folderPath, true);
            }
        }
    }
}
