namespace VelneLio.CommonRuntime.Logging
{
    /// <summary>
    /// The kind of a central log entry.
    /// </summary>
    public enum LogType
    {
        Info,
        Error
    }
}
