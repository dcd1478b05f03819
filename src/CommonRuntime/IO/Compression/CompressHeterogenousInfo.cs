/*
 * One item to compress; Type says whether Content, FilePath or Bytes holds its data.
 */
namespace VelneLio.CommonRuntime.IO.Compression
{
   public class CompressHeterogenousInfo
   {
      public enum InfoType
      {
         String,
         File,
         Bytes
      }

      public InfoType Type { get; set; }
      public string Content { get; set; }
      public string FilePath { get; set; }
      public byte[] Bytes { get; set; }
   }
}
