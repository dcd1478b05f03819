/*
 * Joins two path parts through Path.Combine, adding nothing of its own.
 */
using System.IO;

namespace VelneLio.CommonRuntime.IO
{
    public static class PathHelper
    {
        public static string Combine(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }
    }
}
