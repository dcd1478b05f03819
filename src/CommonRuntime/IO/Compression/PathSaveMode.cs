namespace VelneLio.CommonRuntime.IO.Compression
{
    /// <summary>
    /// How a file's path is stored as its entry name when a folder is added.
    /// </summary>
    public enum PathSaveMode
    {
        Absolute,
        Relative,
        None
    }
}
