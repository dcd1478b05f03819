/*
 * Lets callers vote on each file and folder while a ZIP archive is built, by assigning delegates.
 * The explicit IZipEventSink methods forward each query to the matching delegate and answer true
 * when none is set.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using JetBrains.Annotations;
using ZetaShortPaths;

namespace VelneLio.CommonRuntime.IO.Compression
{
    /// <summary>
    /// A base class for an event sink that provides some virtual methods/event delegates that you can use when
    /// creating new ZIP archives.
    /// </summary>
    [ComVisible( true )]
    public class ZipEventSink : IZipEventSink
    {
        /// <summary>
        /// Delegate type for OnBeforeEnterFolder.
        /// </summary>
        [NotNull]
        public delegate bool OnBeforeEnterFolderDelegate( CompressHeterogeneousInfos sender, [NotNull] string folderPathToEnter );

        /// <summary>
        /// Delegate type for OnBeforeAddFile.
        /// </summary>
        [NotNull]
        public delegate bool OnBeforeAddFileDelegate( CompressHeterogeneousInfos sender, [NotNull] string filePathToAdd );

        public OnBeforeAddFileDelegate?    BeforeAddFile    { get; set; }
        public OnBeforeEnterFolderDelegate BeforeEnterFolder { get; set; }

        # region Implementation of IZipEventSink

        bool IZipEventSink.OnBeforeAddFile( CompressHeterogeneousInfos sender, string filePathToAdd )
        {
            // Reading the property into a local once means the null check and the call see the
            // same delegate even if the property is reassigned in between.
            OnBeforeAddFileDelegate? action = BeforeAddFile;

            // Short-circuits to true when no delegate is set; otherwise the delegate's own return
            // value is passed back.
            return ( action == null ) || action( sender, filePathToAdd );
        }

        bool IZipEventSink.OnBeforeEnterFolder( CompressHeterogeneousInfos sender, string folderPathToEnter )
        {
            OnBeforeEnterFolderDelegate? action = BeforeEnterFolder;

            // Same rule as for files: no delegate gives true.
            return ( action == null ) || action( sender, folderPathToEnter );
        }

        # endregion
    }
}
