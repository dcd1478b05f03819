/*
 * Stand-in for the ZetaLongPaths library, which no registry serves here. It holds only the
 * members that the upload clients call: the file name of a path, and a file handle opened with
 * the given disposition, access and sharing, made through System.IO so that it works under Mono.
 */
using System;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace ZetaLongPaths
{
    public static class ZlpPathHelper
    {
        public static string GetFileNameFromFilePath(string filePath)
        {
            return Path.GetFileName(filePath);
        }
    }

    public static class ZlpIOHelper
    {
        /// <summary>
        /// Opens the file; the handle belongs to the caller, who closes it, usually through the
        /// FileStream that wraps it.
        /// </summary>
        public static SafeFileHandle CreateFileHandle(
            string filePath,
            Native.CreationDisposition creationDisposition,
            Native.FileAccess fileAccess,
            Native.FileShare fileShare,
            bool useAsync = false)
        {
            var stream = new FileStream(
                filePath,
                toFileMode(creationDisposition),
                toFileAccess(fileAccess),
                toFileShare(fileShare),
                4096,
                useAsync ? FileOptions.Asynchronous : FileOptions.None);

            // The stream is dropped without closing, so that only the returned handle owns the file.
            // Under Mono a FileStream made from a handle leaves it open when disposed, so the handle
            // is closed by its own Dispose or, at the latest, when it is collected.
            GC.SuppressFinalize(stream);
            return new SafeFileHandle(stream.SafeFileHandle.DangerousGetHandle(), true);
        }

        private static FileMode toFileMode(Native.CreationDisposition creationDisposition)
        {
            switch (creationDisposition)
            {
                case Native.CreationDisposition.OpenExisting:
                    return FileMode.Open;
                default:
                    throw new NotSupportedException(creationDisposition.ToString());
            }
        }

        private static FileAccess toFileAccess(Native.FileAccess fileAccess)
        {
            switch (fileAccess)
            {
                case Native.FileAccess.GenericRead:
                    return FileAccess.Read;
                default:
                    throw new NotSupportedException(fileAccess.ToString());
            }
        }

        private static FileShare toFileShare(Native.FileShare fileShare)
        {
            switch (fileShare)
            {
                case Native.FileShare.Read:
                    return FileShare.Read;
                default:
                    throw new NotSupportedException(fileShare.ToString());
            }
        }
    }
}

namespace ZetaLongPaths.Native
{
    public enum CreationDisposition
    {
        OpenExisting = 3
    }

    [Flags]
    public enum FileAccess : uint
    {
        GenericRead = 0x80000000
    }

    [Flags]
    public enum FileShare
    {
        Read = 1
    }
}
