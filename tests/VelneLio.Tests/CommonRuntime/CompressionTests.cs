/*
 * Tests how CompressHeterogeneousInfos and CompressStringsInfo collect items and how
 * DecompressionHelper reads a zip archive back. Each test gets its own instance, and so a fresh
 * folder under the temp path, which Dispose deletes with everything in it. Write puts the first
 * letter of each file's name into the file, so later checks can match an item's bytes against its
 * name. Zip builds archives in memory with SharpZipLib for the decompression tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using VelneLio.CommonRuntime.IO.Compression;
using Xunit;
using T = VelneLio.CommonRuntime.IO.Compression.CompressHeterogeneousInfo.InfoType;

namespace VelneLio.Tests.CommonRuntime;

public sealed class CompressionTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "vl-" + Guid.NewGuid());

    public void Dispose()
    {
        if (Directory.Exists(_root)) Directory.Delete(_root, true);
    }

    private void Write(string relativePath)
    {
        var path = Path.Combine(_root, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // For example, "sub/b.txt" holds "b".
        File.WriteAllText(path, Path.GetFileName(path).Substring(0, 1));
    }

    private static byte[] Zip(params (string Name, byte[] Data)[] entries)
    {
        // The MemoryStream is closed along with the ZipOutputStream. ToArray still works on a
        // closed MemoryStream, and the archive is complete only after the zip stream has written
        // its end.
        var ms = new MemoryStream();
        using (var zip = new ZipOutputStream(ms))
            foreach (var e in entries)
            {
                zip.PutNextEntry(new ZipEntry(e.Name));
                zip.Write(e.Data, 0, e.Data.Length);
            }
        return ms.ToArray();
    }

    [Fact]
    public void AddMethods_StoreTypeNameAndContent()
    {
        string P(string name) => Path.Combine(_root, name);
        var infos = new CompressHeterogeneousInfos();
        infos.AddFile(P("a.txt"));
        infos.AddFile(new FileInfo("rel.txt"));
        infos.AddFiles(new[] { P("b.txt") });
        infos.AddFiles(new[] { P("c.txt") }, "docs");
        infos.AddFiles(new[] { P("d.txt") }, "");
        infos.AddString("text");
        infos.AddBytes(new byte[] { 1 }, "e.bin");

        var items = infos.GetItems();
        Assert.Equal("File,File,File,File,File,String,Bytes", string.Join(",", items.Select(i => i.Type)));
        // A relative FileInfo is stored as its full path against the current directory. The string
        // item has an empty path, and the byte item takes the given name.
        Assert.Equal(new[] { P("a.txt"), Path.GetFullPath("rel.txt"), P("b.txt"), P("c.txt"), P("d.txt"), "", "e.bin" }, items.Select(i => i.FilePath));
        // Only a non-empty folder name gives a RelativeFilePath; an empty one behaves like none.
        Assert.Equal(new[] { null, null, null, Path.Combine("docs", "c.txt"), null, null, null }, items.Select(i => i.RelativeFilePath));
        Assert.Equal("text", items[5].Content);
        Assert.Equal(new byte[] { 1 }, items[6].Bytes);
    }

    [Fact]
    public void CompressStringsInfo_AddString_KeepsOrderAndEmptyNames()
    {
        var info = new CompressStringsInfo();
        info.AddString("one", "1.txt");
        info.AddString("two");
        // A string added without a name gets an empty one, and the pairs stay in the order they
        // were added.
        Assert.Equal("one|1.txt|two|", string.Join("|", info.InternalStringPairs.Select(p => p.Item1 + "|" + p.Item2)));
    }

    /// <summary>
    /// Expected entries are separated by "|", with "/" standing for the separator and "*" for the
    /// root folder. Flat keeps only top-level files, Absolute and None both give full paths, a
    /// prefix goes in front of relative paths, and an undefined mode gives bare file names. In
    /// every case the sink drops no.txt and the whole skip folder.
    /// </summary>
    [Theory]
    [InlineData(DeepMode.Deep, PathSaveMode.Relative, null, "a.txt|sub/b.txt|sub/deep/c.txt")]
    [InlineData(DeepMode.Flat, PathSaveMode.Relative, null, "a.txt")]
    [InlineData(DeepMode.Deep, PathSaveMode.Relative, "pre", "pre/a.txt|pre/sub/b.txt|pre/sub/deep/c.txt")]
    [InlineData(DeepMode.Flat, PathSaveMode.Absolute, null, "*/a.txt")]
    [InlineData(DeepMode.Flat, PathSaveMode.None, null, "*/a.txt")]
    [InlineData(DeepMode.Deep, (PathSaveMode)9, null, "a.txt|b.txt|c.txt")]
    public void AddFolder_NamesEntriesByMode_AndObeysSink(DeepMode deep, PathSaveMode mode, string postfix, string expected)
    {
        foreach (var f in new[] { "a.txt", "sub/b.txt", "sub/no.txt", "sub/deep/c.txt", "skip/d.txt", "skip/inner/e.txt" }) Write(f);
        var sink = new ZipEventSink
        {
            BeforeAddFile = (s, p) => Path.GetFileName(p) != "no.txt",
            BeforeEnterFolder = (s, p) => Path.GetFileName(p) != "skip"
        };
        var infos = new CompressHeterogeneousInfos();
        infos.AddFolder(_root, sink, deep, mode, postfix);

        // The items are sorted ordinally because the file system gives no fixed order.
        var items = infos.GetItems().OrderBy(i => i.FilePath, StringComparer.Ordinal).ToArray();
        Assert.Equal(expected.Replace("*", _root).Replace('/', Path.DirectorySeparatorChar).Split('|'), items.Select(i => i.FilePath));
        Assert.All(items, i => Assert.Equal(T.Bytes, i.Type));
        // Every file is read into a Bytes item whose content matches the first letter of its name.
        Assert.All(items, i => Assert.Equal(Path.GetFileName(i.FilePath).Substring(0, 1), Encoding.ASCII.GetString(i.Bytes)));
    }

    [Fact]
    public void AddFolder_WithoutSink_TakesEveryFile()
    {
        foreach (var f in new[] { "no.txt", "skip/d.txt", "skip/inner/e.txt" }) Write(f);
        var infos = new CompressHeterogeneousInfos();
        // The defaults descend into every folder and name entries relative to the root.
        infos.AddFolder(_root);
        Assert.Equal(new[] { "no.txt", "skip/d.txt", "skip/inner/e.txt" }.Select(n => n.Replace('/', Path.DirectorySeparatorChar)),
            infos.GetItems().Select(i => i.FilePath).OrderBy(n => n, StringComparer.Ordinal));
    }

    [Fact]
    public void DecompressItems_ReadsEveryEntry()
    {
        var big = new byte[10000];
        // A fixed seed keeps the 10000 bytes the same in every run, and "Grüße" checks UTF-8
        // decoding of non-ASCII letters.
        new Random(1).NextBytes(big);
        var items = DecompressionHelper.DecompressItems(Zip(("t.txt", Encoding.UTF8.GetBytes("Grüße")), ("d/b.bin", big))).ToArray();

        // Names keep the "/" stored in the archive, whatever the platform's separator.
        Assert.Equal(new[] { "t.txt", "d/b.bin" }, items.Select(i => i.FileName));
        Assert.Equal("Grüße", items[0].DecompressedString);
        Assert.Equal(big, items[1].DecompressedBytes);
    }

    [Fact]
    public void DecompressItems_GivesNullForNoInputOrNoEntries()
    {
        // No input, empty input and an archive with no entries all give null rather than an empty
        // sequence.
        Assert.Null(DecompressionHelper.DecompressItems(null));
        Assert.Null(DecompressionHelper.DecompressItems(new byte[0]));
        Assert.Null(DecompressionHelper.DecompressItems(Zip()));
    }

    [Fact]
    public void SaveToFile_CreatesFoldersAndOverwrites()
    {
        var item = DecompressionHelper.DecompressItems(Zip(("x.txt", Encoding.UTF8.GetBytes("new")))).Single();
        var target = Path.Combine(_root, "n1", "n2", "x.txt");
        item.SaveToFile(target);
        Assert.Equal("new", File.ReadAllText(target));
        // The longer existing file must be cut down to the new content, not merely overwritten at
        // its start.
        File.WriteAllText(target, "older and longer");
        item.SaveToFile(target);
        Assert.Equal("new", File.ReadAllText(target));
        var folder = Environment.CurrentDirectory;
        // A bare file name has no folder part, so it is saved in the current directory, which is
        // changed for this call and restored in finally.
        Environment.CurrentDirectory = Path.GetDirectoryName(target);
        try { item.SaveToFile("plain.txt"); } finally { Environment.CurrentDirectory = folder; }
        Assert.Equal("new", File.ReadAllText(Path.Combine(_root, "n1", "n2", "plain.txt")));
    }
}
