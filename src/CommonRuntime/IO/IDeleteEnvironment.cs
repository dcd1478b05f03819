using System.IO;

namespace VelneLio.CommonRuntime.IO
{
    /// <summary>
    /// Tells DeleteHelper where items go that are not deleted permanently.
    /// </summary>
    public interface IDeleteEnvironment
    {
        DirectoryInfo DeletedDataFolderPath { get; }
    }
}
