/*
 * Tests DeleteHelper on a temporary tree holding one file and one folder with a nested file. The
 * tree is built per test instance and removed in Dispose. A permanent delete, or a helper built
 * without an environment, must remove both and never create the deleted-data folder. A
 * non-permanent delete must move both into that folder, renamed with a GUID and a .deleted suffix,
 * with their contents intact.
 */
using System;
using System.IO;
using System.Linq;
using VelneLio.CommonRuntime.Helper;
using VelneLio.CommonRuntime.IO;
using Xunit;

namespace VelneLio.Tests.CommonRuntime;

public sealed class DeleteHelperTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "vl-" + Guid.NewGuid());
    private readonly string _file, _folder;

    /// <summary>
    /// Minimal IDeleteEnvironment that only supplies the folder that non-permanent deletes move
    /// items into.
    /// </summary>
    private sealed class Environment : IDeleteEnvironment
    {
        public DirectoryInfo DeletedDataFolderPath { get; set; }
    }

    public DeleteHelperTests()
    {
        _file = Path.Combine(_root, "f.txt");
        _folder = Path.Combine(_root, "d");
        Directory.CreateDirectory(Path.Combine(_folder, "inner"));
        File.WriteAllText(_file, "f");
        File.WriteAllText(Path.Combine(_folder, "inner", "g.txt"), "g");
    }

    public void Dispose() => Directory.Delete(_root, true);

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Delete_Permanently_AlsoForcedByNullEnvironment(bool withEnvironment)
    {
        var bin = Path.Combine(_root, "bin");
        // When withEnvironment is false the helper gets null and the calls pass permanent as
        // false, so the test expects the missing environment alone to force a permanent delete.
        var helper = new DeleteHelper(withEnvironment ? new Environment { DeletedDataFolderPath = new DirectoryInfo(bin) } : null);
        helper.DeleteFile(_file, "test", withEnvironment);
        helper.DeleteFolder(_folder, "test", withEnvironment);

        Assert.False(File.Exists(_file));
        Assert.False(Directory.Exists(_folder));
        Assert.False(Directory.Exists(bin));
    }

    [Fact]
    public void Delete_NotPermanently_MovesIntoDeletedDataFolder()
    {
        var bin = new DirectoryInfo(Path.Combine(_root, "bin"));
        var helper = new DeleteHelper(new Environment { DeletedDataFolderPath = bin });
        helper.DeleteFile(_file, "test", false);
        helper.DeleteFolder(_folder, "test", false);

        Assert.False(File.Exists(_file));
        Assert.False(Directory.Exists(_folder));
        const string guid = "[0-9a-f-]{36}";
        var movedFile = bin.GetFiles().Single();
        Assert.Matches("^f\\.txt\\." + guid + "\\.deleted$", movedFile.Name);
        Assert.Equal("f", File.ReadAllText(movedFile.FullName));
        var movedFolder = bin.GetDirectories().Single();
        Assert.Matches("^d\\." + guid + "\\.deleted$", movedFolder.Name);
        // Reading the nested file through the moved folder shows the folder moved as a whole,
        // subfolders included.
        Assert.Equal("g", File.ReadAllText(Path.Combine(movedFolder.FullName, "inner", "g.txt")));
    }
}
