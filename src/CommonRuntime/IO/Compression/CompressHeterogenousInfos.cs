/*
 * Collects items for compression in insertion order, plus password settings that are only stored
 * here. Files added with AddFile stay as path references, while AddFolder reads every accepted
 * file into memory at once and stores it as a Bytes item named by the chosen PathSaveMode. An
 * optional event sink can skip whole folders or single files during the walk.
 */
using System.Collections.Generic;
using System.IO;
using ZetaLongPaths;

namespace VelneLio.CommonRuntime.IO.Compression
{
   public class CompressHeterogenousInfos
   {
      /// <summary>
      /// Insertion order is kept; GetItems hands out a copy, InternalItems the live list.
      /// </summary>
      private readonly List<CompressHeterogenousInfo> _items = new List<CompressHeterogenousInfo>();
      public bool IsPasswordProtected { get; set; }
      public string Password { get; set; }

      public void Add(CompressHeterogenousInfo info)
      {
         _items.Add(info);
      }

      public void AddFile(string filePath)
      {
         _items.Add(new CompressHeterogenousInfo{Type = CompressHeterogenousInfo.InfoType.File, FilePath = filePath});
      }

      /// <summary>
      /// Null or empty arrays add nothing; null entries inside the array are added as they are.
      /// </summary>
      public void AddFiles(string[] filePaths)
      {
         if (filePaths != null && filePaths.Length > 0)
         {
            foreach (string filePath in filePaths)
            {
               _items.Add(new CompressHeterogenousInfo{Type = CompressHeterogenousInfo.InfoType.File, FilePath = filePath});
            }
         }
      }

      /// <summary>
      /// Defaults: no event sink, recursive walk, entry names relative to folderPath.
      /// </summary>
      public void AddFolder(string folderPath)
      {
         AddFolder(folderPath, null, DeepMode.Deep, PathSaveMode.Relative);
      }
      public void AddFolder(string folderPath, IZipEventSink eventSink)
      {
         AddFolder(folderPath, eventSink, DeepMode.Deep, PathSaveMode.Relative);
      }
      public void AddFolder(string folderPath, IZipEventSink eventSink, DeepMode deep)
      {
         AddFolder(folderPath, eventSink, deep, PathSaveMode.Relative);
      }
      public void AddFolder(string folderPath, IZipEventSink eventSink, DeepMode deep, PathSaveMode pathSaveMode)
      {
         // The folder is passed twice so the base stays fixed while the current folder changes
         // during recursion.
         doAddFolder(folderPath, folderPath, eventSink, deep, pathSaveMode, null);
      }
      public void AddFolder(string folderPath, IZipEventSink eventSink, DeepMode deep, PathSaveMode pathSaveMode, string relativeRootPostfix)
      {
         doAddFolder(folderPath, folderPath, eventSink, deep, pathSaveMode, relativeRootPostfix);
      }

      private void doAddFolder(string baseFolderPath, string currentFolderPath, IZipEventSink eventSink, DeepMode deep, PathSaveMode pathSaveMode, string relativeRootPostfix)
      {
         // A false answer skips this folder's files and, since the recursion happens inside this
         // block, all of its subfolders too.
         if (eventSink == null || eventSink.OnBeforeEnterFolder(this, currentFolderPath))
         {
            var files = ZlpIOHelper.GetFiles(currentFolderPath);
            foreach (var file in files)
            {
               if (eventSink == null || eventSink.OnBeforeAddFile(this, file.FullName))
               {
                  string entryName;

                  // Relative names are measured from the top folder, not the current one, and may
                  // be prefixed with relativeRootPostfix; None keeps only the file name, so equal
                  // names in different subfolders yield equal entry names.
                  switch (pathSaveMode)
                  {
                     case PathSaveMode.Absolute:
                        entryName = PathHelper.SplitPath(file.FullName).DirectoryAndNameWithExtension;
                        break;
                     case PathSaveMode.Relative:
                        entryName = PathHelper.GetRelativePath(baseFolderPath, file.FullName);

                        if (!string.IsNullOrEmpty(relativeRootPostfix))
                        {
                           entryName = PathHelper.Combine(relativeRootPostfix, entryName);
                        }

                        break;
                     case PathSaveMode.None:
                        entryName = ZlpPathHelper.GetFileNameFromFilePath(file.FullName);
                        break;
                     default:
                        entryName = ZlpPathHelper.GetFileNameFromFilePath(file.FullName);
                        break;
                  }

                  {
                     // Opened through a long-path handle for reading only, while others may still
                     // read the file.
                     using (var fs = new FileStream(
                        ZlpIOHelper.CreateFileHandle(
                           file.FullName,
                           ZetaLongPaths.Native.CreationDisposition.OpenExisting,
                           ZetaLongPaths.Native.FileAccess.GenericRead,
                           ZetaLongPaths.Native.FileShare.Read),
                        System.IO.FileAccess.Read))
                     {
                        // Buffer is sized from the length at open; the loop repeats Read because
                        // one call may return fewer bytes, and stops early if the stream ends.
                        byte[] buffer = new byte[fs.Length];
                        int read = 0, count;
                        while (read < buffer.Length && (count = fs.Read(buffer, read, buffer.Length - read)) > 0)
                        {
                            read += count;
                        }

                        // The file becomes a Bytes item, not a File item, so its content is fixed
                        // at this moment.
                        AddBytes(buffer, entryName);
                     }
                  }
               }
            }

            // Subfolders are visited after this folder's files, depth first.
            if (deep == DeepMode.Deep)
            {
               var folders = ZlpIOHelper.GetDirectories(currentFolderPath);
               foreach (var folder in folders)
               {
                  doAddFolder(baseFolderPath, folder.FullName, eventSink, deep, pathSaveMode, relativeRootPostfix);
               }
            }
         }
      }

      public void AddString(string content)
      {
         AddString(content, null);
      }

      public void AddString(string content, string fileName)
      {
         // A null name is stored as an empty string, so FilePath is never null for string items.
         if (fileName == null)
         {
            fileName = string.Empty;
         }
         _items.Add(new CompressHeterogenousInfo { Type = CompressHeterogenousInfo.InfoType.String, Content = content, FilePath = fileName });
      }

      public void AddBytes(byte[] content)
      {
         AddBytes(content, null);
      }

      public void AddBytes(byte[] content, string fileName)
      {
         // Same rule as AddString: null becomes an empty entry name.
         if (fileName == null)
         {
            fileName = string.Empty;
         }
         _items.Add(new CompressHeterogenousInfo { Type = CompressHeterogenousInfo.InfoType.Bytes, Bytes = content, FilePath = fileName });
      }

      public CompressHeterogenousInfo[] GetItems()
      {
         return _items.ToArray();
      }

      /// <summary>
      /// Changes made through this list alter the collection itself.
      /// </summary>
      public List<CompressHeterogenousInfo> InternalItems
      {
         get { return _items; }
      }
   }
}
