/*
 * Returns a file's length in bytes; paths not naming an existing file, directories included, throw
 * FileNotFoundException.
 */
using System.IO;

namespace VelneLio.ClientLib {
  public static class FileLengthHelper {
    public static long GetFileSize(string filepath) {
      if (File.Exists(filepath)) {
        FileInfo fi = new FileInfo(filepath);
        return fi.Length;
      } else {
        throw new FileNotFoundException();
      }
    }
  }
}
