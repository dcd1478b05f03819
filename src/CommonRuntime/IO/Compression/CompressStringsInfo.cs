/*
 * Stores content strings paired with file names, in the order added, and exposes the pairs only
 * inside the assembly through an internal list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using JetBrains.Annotations;

namespace VelneLio.CommonRuntime.IO.Compression
{
    /// <summary>
    /// A class that contains information about a ZIP archive and its contents.
    /// </summary>
    [ComVisible( true )]
    public sealed class CompressStringsInfo
    {
        internal List<Tuple<string, string>> InternalStringPairs { get; } = new List<Tuple<string, string>>();

        public void AddString( [NotNull] string content, [CanBeNull] string fileName = null )
        {
            // A null file name is stored as an empty string, so every pair has a non-null second
            // item; the content is stored as given.
            InternalStringPairs.Add( Tuple.Create( content, fileName ?? string.Empty ) );
        }
    }
}
