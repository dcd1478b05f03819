namespace VelneLio.CommonRuntime.IO.Compression
{
    /// <summary>
    /// Asked while a folder is added to CompressHeterogeneousInfos; false skips the file, or the
    /// folder with all it holds.
    /// </summary>
    public interface IZipEventSink
    {
        bool OnBeforeAddFile(CompressHeterogeneousInfos sender, string filePathToAdd);

        bool OnBeforeEnterFolder(CompressHeterogeneousInfos sender, string folderPathToEnter);
    }
}
