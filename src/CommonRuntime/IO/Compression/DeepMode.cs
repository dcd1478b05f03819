namespace VelneLio.CommonRuntime.IO.Compression
{
    /// <summary>
    /// Whether adding a folder walks into its subfolders.
    /// </summary>
    public enum DeepMode
    {
        /// <summary>
        /// The folder and all its subfolders.
        /// </summary>
        Deep,

        /// <summary>
        /// Only the files directly in the folder.
        /// </summary>
        Flat
    }
}
