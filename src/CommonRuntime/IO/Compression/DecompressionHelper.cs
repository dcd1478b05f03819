/*
 * Unpacks a zip archive held in memory into one DecompressedItemInfo per entry, each holding the
 * entry's name and its fully read bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;

using ICSharpCode.SharpZipLib.Zip;

namespace VelneLio.CommonRuntime.IO.Compression
{
   public static class DecompressionHelper
   {
      public static IEnumerable<DecompressedItemInfo> DecompressItems(byte[] input)
      {
         // Null or empty input gives null, not an empty sequence; so does an archive without
         // entries.
         if (input == null || input.Length <= 0)
         {
            return null;
         }

         var list = new List<DecompressedItemInfo>();

         using (MemoryStream msInput = new MemoryStream(input))
         {
            // Umwandeln des Zip-StromS in alle Einzelteilstroeme
            using (var inputStream = new ZipInputStream(msInput))
            {
               ZipEntry theEntry;
               // GetNextEntry positions the stream at the next entry; Read then returns only that
               // entry's data until it is used up.
               while ((theEntry = inputStream.GetNextEntry()) != null)
               {
                  using (var msOutput = new MemoryStream())
                  {
                     byte[] data = new byte[4096];

                     int size;
                     // Copies in 4 KB chunks until Read returns 0, the end of this entry; an entry
                     // with no data yields an empty array.
                     while (true)
                     {
                        size = inputStream.Read(data, 0, data.Length);
                        if (size > 0)
                        {
                           msOutput.Write(data, 0, size);
                        }
                        else
                        {
                           break;
                        }
                     }

                     using (BinaryReader br = new BinaryReader(msOutput))
                     {
                        // Rewinds and copies the collected bytes into an array of exact length.
                        var dataN = new byte[msOutput.Length];
                        msOutput.Seek(0, SeekOrigin.Begin);
                        br.Read(dataN, 0, (int)msOutput.Length);

                        DecompressedItemInfo dii = new DecompressedItemInfo(dataN, theEntry.Name);
                        list.Add(dii);
                     }
                  }
               }
            }
         }
         if (list.Count <= 0)
         {
            return null;
         }

         // Returned as an array, though callers see it only as IEnumerable.
         return list.ToArray();
      }
   }
}
