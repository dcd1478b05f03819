/*
 * Collects entries to be packed into an archive, along with the archive-wide settings: the
 * password flag, the password, the compression level and error-tolerant reading. All IList members
 * and Add helpers write to the single InternalItems list, which consumers read through GetItems or
 * enumeration. AddFile and AddFiles create File entries that keep only paths. AddString and
 * AddBytes store content under a name. AddFolder walks a folder tree and reads every accepted file
 * into a Bytes entry. The recursion in doAddFolder passes down the top folder path unchanged, so
 * that relative names keep the subfolder structure.
 */
namespace VelneLio.CommonRuntime.IO.Compression
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.IO;
    using ZetaShortPaths;

    /// <summary>
    /// Hält eine Liste von CompressHeterogeneousInfo Objekten.
    /// </summary>
    [ComVisible(true)]
    public sealed class CompressHeterogeneousInfos : System.Collections.Generic.IList<CompressHeterogeneousInfo>
    {
        /// <summary>
        /// Ob der Pfad geschützt ist.
        /// </summary>
        public bool IsPasswordProtected {get;set; }

        /// <summary>
        /// Passwort.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Fügt der Liste ein zu komprimierendes Objekt hinzu.
        /// </summary>
        /// <param name="info"></param>
        public void Add(CompressHeterogeneousInfo info)
        {
            // No null or duplicate check is made, so the same instance can appear several times
            // and will then be packed several times.
            this.InternalItems.Add(info);
        }

        /// <summary>
        /// Item list.
        /// </summary>
        internal List<CompressHeterogeneousInfo> InternalItems { get; } = new List<CompressHeterogeneousInfo>();

        /// <summary>
        /// Clear.
        /// </summary>
        public void Clear()
        {
            this.InternalItems.Clear();
        }

        /// <summary>
        /// Contains.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(CompressHeterogeneousInfo item)
        {
            return this.InternalItems.Contains(item);
        }

        /// <summary>
        /// CopyTo
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        public void CopyTo(CompressHeterogeneousInfo[] array, int arrayIndex)
        {
            this.InternalItems.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Remove
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Remove(CompressHeterogeneousInfo item)
        {
            return this.InternalItems.Remove(item);
        }

        /// <summary>
        /// Count
        /// </summary>
        public int Count
        {
            get { return this.InternalItems.Count; }
        }

        /// <summary>
        /// ReadOnly
        /// </summary>
        public bool IsReadOnly
        {
            // Forwards List's explicit ICollection value, which is false, so callers may add and
            // remove freely.
            get { return ((System.Collections.Generic.ICollection<CompressHeterogeneousInfo>)this.InternalItems).IsReadOnly; }
        }

        /// <summary>
        /// The generic enumerator is implemented explicitly, so LINQ and IEnumerable&lt;T&gt;
        /// callers get typed items. A foreach over the concrete type binds to the public
        /// non-generic method below and casts each item.
        /// </summary>
        System.Collections.Generic.IEnumerator<CompressHeterogeneousInfo> System.Collections.Generic.IEnumerable<CompressHeterogeneousInfo>.GetEnumerator()
        {
            return this.InternalItems.GetEnumerator();
        }

        /// <summary>
        /// Items 
        /// </summary>
        /// <returns></returns>
        public System.Collections.IEnumerator GetEnumerator()
        {
            // This public method also satisfies the non-generic IEnumerable contract inherited
            // through IList<T>.
            return this.InternalItems.GetEnumerator();
        }

        /// <summary>
        /// IndexOf
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public int IndexOf(CompressHeterogeneousInfo item)
        {
            return this.InternalItems.IndexOf(item);
        }

        /// <summary>
        /// Insert
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        public void Insert(int index, CompressHeterogeneousInfo item)
        {
            this.InternalItems.Insert(index, item);
        }

        /// <summary>
        /// Remove
        /// </summary>
        /// <param name="index"></param>
        public void RemoveAt(int index)
        {
            this.InternalItems.RemoveAt(index);
        }

        /// <summary>
        /// Liefert das Item an index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public CompressHeterogeneousInfo this[int index]
        {
            get
            {
                // An index outside 0..Count-1 throws from the underlying List.
                return this.InternalItems[index];
            }
            set
            {
                // Replaces the entry in place without validation, so a null entry can be stored
                // here.
                this.InternalItems[index] = value;
            }
        }

        /// <summary>
        /// Fügt der Liste das Element hinzu.
        /// </summary>
        /// <param name="filePath"></param>
        public void AddFile(System.IO.FileInfo filePath)
        {
            // FullName gives the absolute path, so the entry's FilePath is always absolute. A null
            // FileInfo throws before anything is added.
            this.AddFile(filePath.FullName);
        }


        /// <summary>
        /// Fügt der Liste das Element hinzu.
        /// </summary>
        /// <param name="filePath"></param>
        public void AddFile(string filePath)
        {
            CompressHeterogeneousInfo item = new CompressHeterogeneousInfo()
            {
                Type = CompressHeterogeneousInfo.InfoType.File,
                FilePath = filePath
            };

            // RelativeFilePath stays null, so the entry carries only the source path.
            this.InternalItems.Add(item);
        }

        /// <summary>
        /// Fügt alle Dateipfade hinzu.
        /// </summary>
        /// <param name="filePaths"></param>
        public void AddFiles(string[] filePaths)
        {
            // A null or empty array adds nothing and does not throw. Null elements still become
            // entries with a null FilePath.
            if (filePaths != null && filePaths.Length > 0)
            {
                foreach (string path in filePaths)
                {
                    CompressHeterogeneousInfo item = new CompressHeterogeneousInfo()
                    {
                        Type = CompressHeterogeneousInfo.InfoType.File,
                        FilePath = path
                    };

                    this.InternalItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Fügt dieses dem Komprimierungsstapel hinzu. Dabei werden nur Datei- und Verzeichnisnamen gespeichert. <br></br>
        /// Somit ist der Relative Ganze Pfad immer die Ursache. Löscht keine Dateien.
        /// </summary>
        /// <param name="filePaths"></param>
        /// <param name="relativeBaseFolder"></param>
        public void AddFiles(string[] filePaths, string relativeBaseFolder)
        {
            // Without a base folder this falls back to the plain overload, so no RelativeFilePath
            // is set.
            if (string.IsNullOrEmpty(relativeBaseFolder))
            {
                this.AddFiles(filePaths);
                return;
            }

            if (filePaths != null && filePaths.Length > 0)
            {
                foreach (string path in filePaths)
                {
                    // The source's directory is dropped and only name plus extension is placed
                    // under the base folder. For example, C:\data\a.txt with base docs gives
                    // roughly docs\a.txt. Two sources with the same file name therefore get the
                    // same RelativeFilePath.
                    CompressHeterogeneousInfo item = new CompressHeterogeneousInfo()
                    {
                        Type = CompressHeterogeneousInfo.InfoType.File,
                        FilePath = path,
                        RelativeFilePath = ZspPathHelper.Combine(relativeBaseFolder, ZspPathHelper.GetNameWithExtension(path))

                    };

                    this.InternalItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Fügt einen Ordner komplett hinzu.
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="eventSink"></param>
        /// <param name="deep"></param>
        public void AddFolder(string folderPath, IZipEventSink eventSink = null, DeepMode deep = DeepMode.Deep, PathSaveMode pathSaveMode = PathSaveMode.Relative)
        {
            // The top folder is both base and current folder at the start, and no prefix is
            // applied.
            doAddFolder(folderPath, folderPath, eventSink, deep, pathSaveMode, null);
        }

        /// <summary>
        /// Fügt den Ordner hinzu.
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="eventSink"></param>
        /// <param name="deep"></param>
        /// <param name="pathSaveMode"></param>
        /// <param name="relativeRootPostfix"></param>
        public void AddFolder(string folderPath, IZipEventSink eventSink, DeepMode deep, PathSaveMode pathSaveMode, string relativeRootPostfix)
        {
            // Same walk as above, but in Relative mode every stored name is additionally placed
            // under relativeRootPostfix.
            doAddFolder(folderPath, folderPath, eventSink, deep, pathSaveMode, relativeRootPostfix);
        }

        /// <summary>
        /// Fügt den Ordner hinzu.
        /// </summary>
        /// <param name="baseFolderPath"></param>
        /// <param name="currentFolderPath"></param>
        /// <param name="eventSink"></param>
        /// <param name="deep"></param>
        /// <param name="pathSaveMode"></param>
        /// <param name="relativeRootPostfix"></param>
        private void doAddFolder(string baseFolderPath, string currentFolderPath, IZipEventSink eventSink, DeepMode deep, PathSaveMode pathSaveMode, string relativeRootPostfix)
        {
            // A veto from the sink skips this folder's files and all of its subfolders, because
            // the recursion sits inside this block.
            if (eventSink == null || eventSink.OnBeforeEnterFolder(this, currentFolderPath))
            {
                // Only files directly in the current folder are listed here; subfolders are
                // handled by the recursion further down.
                FileInfo[] fis = ZetaShortPaths.ZspIOHelper.GetFiles(currentFolderPath, "*.*");


                for (int i = 0; i < fis.Length; i++)
                {
                    FileInfo fi = fis[i];

                    // The sink can reject single files. A rejected file is neither read nor added.
                    if (eventSink == null || eventSink.OnBeforeAddFile(this, fi.FullName))
                    {
                        string pathSaveValue;

                        // Wie soll der Pfad gespeichert werden?
                        switch (pathSaveMode)
                        {

                            case PathSaveMode.Absolute:
                                // Absolute mode stores the directory and the name with extension
                                // as split from the full path.
                                pathSaveValue = ZetaShortPaths.ZspPathHelper.SplitPath(fi.FullName).DirectoryAndNameWithExtension;
                                break;

                            case PathSaveMode.Relative:
                                // The path is computed against the top base folder, not the
                                // current folder, so nested files keep their subfolder names. For
                                // example, base C:\in and file C:\in\sub\x.txt give roughly
                                // sub\x.txt.
                                pathSaveValue = ZetaShortPaths.ZspPathHelper.GetRelativePath(baseFolderPath, fi.FullName);

                                if (string.IsNullOrEmpty(relativeRootPostfix) == false)
                                {
                                    // With prefix pre, the example above becomes roughly
                                    // pre\sub\x.txt. An empty or null prefix leaves the name
                                    // unchanged.
                                    pathSaveValue = ZetaShortPaths.ZspPathHelper.Combine(relativeRootPostfix, pathSaveValue);
                                }
                                break;


                            case PathSaveMode.None:
                                // None stores the full file path unchanged as the entry name.
                                pathSaveValue = fi.FullName;
                                break;

                            default:
                                // Any other PathSaveMode value stores just the file name, which
                                // flattens the folder structure.
                                pathSaveValue = ZetaShortPaths.ZspPathHelper.GetFileNameFromFilePath(fi.FullName);
                                break;
                        }



                        // The read runs inside Protect, and the UseErrorTolerantFileAccess setting
                        // is passed on as its Use flag.
                        ZspSimpleFileAccessProtector.Protect(() =>
                        {
                            // The file is opened read-only with FileShare.Read, so other readers
                            // are allowed while the file is being read.
                            using (FileStream fs = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                // The whole file is buffered in memory, sized from its length at
                                // open time.
                                byte[] bytes = new byte[fs.Length];
                                int read = 0, count;
                                while (read < bytes.Length && (count = fs.Read(bytes, read, bytes.Length - read)) > 0)
                                {
                                    read += count;
                                }

                                // The content becomes a Bytes entry named by pathSaveValue.
                                // Changes made to the file after this point are not seen in the
                                // entry.
                                this.AddBytes(bytes, pathSaveValue);
                            }

                        }, new ZspSimpleFileAccessProtectorInformation()
                        {
                            Use = this.UseErrorTolerantFileAccess
                        });

                    }
                }

                // In any mode other than Deep, only the top folder's own files are added.
                if (deep == DeepMode.Deep)
                {
                    DirectoryInfo[] subDirs = ZetaShortPaths.ZspIOHelper.GetDirectories(currentFolderPath, "*");

                    foreach (DirectoryInfo dir in subDirs)
                    {
                        // baseFolderPath is passed down unchanged, so relative names at every
                        // depth are measured from the original top folder.
                        this.doAddFolder(baseFolderPath, dir.FullName, eventSink, deep, pathSaveMode, relativeRootPostfix);
                    }
                }
            }
        }

        /// <summary>
        /// Fügt einen String hinzu. Andernfalls wird der Dateiname angelegt.
        /// </summary>
        /// <param name="content"></param>
        /// <param name="fileName"></param>
        public void AddString(string content, string fileName = null)
        {
            // A missing name becomes an empty string, so FilePath is never null for string
            // entries.
            if (fileName == null)
            {
                fileName = string.Empty;
            }

            // The text is kept in Content, and the name goes into FilePath rather than
            // RelativeFilePath.
            CompressHeterogeneousInfo item = new CompressHeterogeneousInfo()
            {
                Type = CompressHeterogeneousInfo.InfoType.String,
                Content = content,
                FilePath = fileName
            };

            this.InternalItems.Add(item);
        }

        /// <summary>
        /// Fügt bytes hinzu.
        /// </summary>
        /// <param name="content"></param>
        /// <param name="fileName"></param>
        public void AddBytes(byte[] content, string fileName = null)
        {
            // As with AddString, a null name becomes an empty string.
            if (fileName == null)
            {
                fileName = string.Empty;
            }

            // The array reference itself is stored, so later changes to it by the caller change
            // the entry's content.
            CompressHeterogeneousInfo item = new CompressHeterogeneousInfo()
            {
                Type = CompressHeterogeneousInfo.InfoType.Bytes,
                Bytes = content,
                FilePath = fileName
            };

            this.InternalItems.Add(item);
        }

        /// <summary>
        /// Liefert die Items als array.
        /// </summary>
        /// <returns></returns>
        public CompressHeterogeneousInfo[] GetItems()
        {
            // ToArray copies the list, so adding or removing entries later does not change the
            // returned array. The entries themselves are still the same shared objects.
            return this.InternalItems.ToArray();
        }

        /// <summary>
        /// Remove all.
        /// </summary>
        /// <param name="match"></param>
        /// <returns></returns>
        public int RemoveAll(Predicate<CompressHeterogeneousInfo> match)
        {
            // Returns how many entries the predicate removed, which is zero when nothing matched.
            return this.InternalItems.RemoveAll(match);
        }

        /// <summary>
        /// Der Komprimierungsgrad
        /// </summary>
        public int Level { get; set; } = 9;

        /// <summary>
        /// Whether or not to use error tolerant file access when reading many files.
        /// Defaults to true since performance is only slightly worsens.
        /// </summary>
        public bool UseErrorTolerantFileAccess {get;set; } = true;
    }
}
