/*
 * Holds one decompressed archive item as raw bytes plus its file name, and can decode those bytes
 * as UTF-8 text or write them to a file on disk.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using JetBrains.Annotations;

namespace VelneLio.CommonRuntime.IO.Compression
{
    /// <summary>
    /// A class that represents a compressed archive item.
    /// </summary>
    [ComVisible( true )]
    public sealed class DecompressedItemInfo
    {
        public DecompressedItemInfo( [NotNull] byte[] decompressedBytes, [NotNull] string fileName )
        {
            DecompressedBytes = decompressedBytes;
            FileName = fileName;
        }

        [ NotNull ]
        public byte[] DecompressedBytes { get; }

        [ NotNull ]
        public string DecompressedString => Encoding.UTF8.GetString( DecompressedBytes );

        [ NotNull ]
        public string FileName { get; }

        public void SaveToFile( [NotNull] string filePath )
        {
            // Missing parent folders are created before writing; a null or empty directory, as for
            // a root path or a plain file name, skips this step.
            string? directory = Path.GetDirectoryName( filePath );

            if ( !string.IsNullOrEmpty( directory ) && !Directory.Exists( directory ) )
            {
                Directory.CreateDirectory( directory );
            }

            // An existing file is deleted first because FileMode.CreateNew below throws when the
            // file exists, so the net effect is an overwrite.
            if ( File.Exists( filePath ) )
            {
                File.Delete( filePath );
            }

            using var fileStream = new FileStream( filePath, FileMode.CreateNew, FileAccess.Write );
            using var binStream = new BinaryWriter( fileStream );

            binStream.Write( DecompressedBytes );
        }
    }
}
