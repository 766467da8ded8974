using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using LogicNP.EZShellExtensions;
using Microsoft.Win32;
using Xunit;

public class ElreToTests : IDisposable
{
    const string Key = "SOFTWARE\\SELLAVEX\\ImageResizeRotate\\";
    static readonly string StandIn = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
    /// <summary>
    /// Read before any test changes the value; it is null when the value is absent, which makes
    /// Dispose delete it rather than write null.
    /// </summary>
    readonly object savedInstallPath = Registry.CurrentUser.CreateSubKey(Key).GetValue("InstallPath");
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own folder.
    /// </summary>
    readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    readonly string[] files;

    public ElreToTests()
    {
        // Each file holds its own full path as text, so a copy can later be checked by comparing
        // its content with the source path.
        files = new[] { Path.Combine(folder, "a.jpg"), Path.Combine(folder, "b.png") };
        foreach (string file in files)
            File.WriteAllText(file, file);
        SetInstallPath(StandIn);
    }

    public void Dispose()
    {
        SetInstallPath(savedInstallPath);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void OneFileGetsTheEditItemWithItsBitmap()
    {
        ShellMenuItem item = Assert.Single(Open(files[0]).GetMenu().Items);
        Assert.Equal("menuitem1", item.Verb);
        Assert.Equal("Edit with SELLAVEX Image Resizer/Rotater", item.Caption);
        Assert.NotNull(item.Bitmap);
    }

    [Fact]
    public void SeveralFilesGetOneParentWithNormalizeAndResize()
    {
        ShellMenuItem parent = Assert.Single(Open(files).GetMenu().Items);
        Assert.True(parent.HasSubMenu);
        Assert.Equal(new[] { "menuitem2", "menuitem3" }, parent.SubMenu.Items.Select(i => i.Verb));
    }

    [Fact]
    public void EditStartsTheAppWithTheFile()
    {
        Assert.True(Run(Open(files[0]), m => m.Items[0]));
        WaitForLog("-open " + files[0]);
    }

    [Theory]
    [InlineData(0, "Normalized", "-normalize")]
    [InlineData(1, "Resized", "-resize")]
    public void NormalizeAndResizeCopyTheFilesAndStartTheApp(int index, string target, string option)
    {
        // Kept as a delegate so the same item can run twice: once to make the copies, and again
        // once they exist.
        Func<bool> run = () => Run(Open(files), m => m.Items[0].SubMenu.Items[index]);
        Assert.True(run());
        string copies = Path.Combine(folder, target);
        // Each copy sits under the Normalized or Resized folder, keeps its file name and matches
        // its source's text.
        Assert.All(files, f => Assert.Equal(f, File.ReadAllText(Path.Combine(copies, Path.GetFileName(f)))));
        WaitForLog($"{option} {copies} -context");
        // The copies exist: the error dialog throws without a display.
        Assert.Throws<TypeInitializationException>(() => run());
    }

    [Fact]
    public void FailsWithoutInstallPath()
    {
        SetInstallPath(null);
        // With InstallPath removed, Normalize reports failure and the Normalized folder is never
        // created.
        Assert.False(Run(Open(files), m => m.Items[0].SubMenu.Items[0]));
        Assert.False(Directory.Exists(Path.Combine(folder, "Normalized")));
    }

    [Fact]
    public void RegisterAddsTheHandlerForEachExtensionAndUnRegisterRemovesIt()
    {
        // These are the keys the stub's UpdateRegistry writes under HKEY_CLASSES_ROOT, one per
        // TargetExtension attribute, named after the type's full name.
        var extensions = typeof(ElreTo.ElreTo).GetCustomAttributes(false).OfType<TargetExtensionAttribute>().Select(a => a.Extension + @"\shellex\ContextMenuHandlers\ElreTo.ElreTo").ToArray();
        Assert.Equal(39, extensions.Length);
        ElreTo.ElreTo.Register(typeof(ElreTo.ElreTo));
        // OpenSubKey returns null for a missing key, and ?. turns that into a failed Equal rather
        // than a NullReferenceException.
        Assert.All(extensions, k => Assert.Equal("{e8742b2d-7246-45fd-9159-0cec13c2a98d}", Registry.ClassesRoot.OpenSubKey(k)?.GetValue("")));
        ElreTo.ElreTo.UnRegister(typeof(ElreTo.ElreTo));
        Assert.All(extensions, k => Assert.Null(Registry.ClassesRoot.OpenSubKey(k)));
    }

    static ElreTo.ElreTo Open(params string[] selection)
    {
        var extension = new ElreTo.ElreTo();
        // Initialize has to succeed before GetMenu or ExecuteMenuItem is used.
        Assert.True(extension.Initialize(selection));
        return extension;
    }

    /// <summary>
    /// The item passed to ExecuteMenuItem is taken from the menu built by this same call.
    /// </summary>
    static bool Run(ElreTo.ElreTo extension, Func<ShellMenu, ShellMenuItem> item) => extension.ExecuteMenuItem(item(extension.GetMenu()));

    static void SetInstallPath(object value)
    {
        // CreateSubKey opens the key or creates it, and DeleteValue with false does not throw when
        // the value is already absent.
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Key))
            if (value == null) key.DeleteValue("InstallPath", false); else key.SetValue("InstallPath", value);
    }

    static void WaitForLog(string line)
    {
        string log = Path.Combine(StandIn, "SELLAVEXImageResizeRotate.log");
        // The whole log is reread every 100 ms and must hold the line exactly; the assertion fails
        // once 60 seconds have passed.
        for (var clock = Stopwatch.StartNew(); !(File.Exists(log) && File.ReadAllLines(log).Contains(line)); Thread.Sleep(100))
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(60), "no log line " + line);
    }
}
