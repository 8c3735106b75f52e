using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

public class InstallerTests
{
    private static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    private readonly string temp = Directory.CreateTempSubdirectory().FullName;

    // Runs a command from the project folder with local app data in the temp folder, no display, and, first on
    // PATH, a chrome and an msedge that record their arguments in chrome.log and msedge.log.
    private int Run(string file, string arguments, bool browsers = true)
    {
        foreach (string browser in browsers ? new[] { "chrome", "msedge" } : new string[0])
        {
            string recorder = Path.Combine(temp, browser);
            File.WriteAllText(recorder, "#!/bin/sh\necho \"$@\" > \"$0.tmp\" && mv \"$0.tmp\" \"$0.log\"\n");
            File.SetUnixFileMode(recorder, UnixFileMode.UserRead | UnixFileMode.UserExecute);
        }
        ProcessStartInfo info = new ProcessStartInfo(file, arguments) { WorkingDirectory = Root };
        info.Environment["PATH"] = temp + ":" + info.Environment["PATH"];
        info.Environment["XDG_DATA_HOME"] = temp;
        info.Environment.Remove("DISPLAY");
        using (Process process = Process.Start(info))
        {
            process.WaitForExit();
            return process.ExitCode;
        }
    }

    private int Helper(string browser, bool browsers = true)
    {
        return Run("dotnet", "pwsh -NoProfile -File src/InstallExtension.ps1 -ExtensionPath " + temp + " -Browser " + browser + " -BrowserWindowHandle 987654321", browsers);
    }

    [Fact]
    public void AutoWithNoBrowserOwningTheWindowExitsOneAndStartsNone()
    {
        Assert.Equal(1, Helper("Auto"));
        Assert.Empty(Directory.GetFiles(temp, "*.log"));
    }

    [Fact]
    public void BrowserThatCannotStartExitsOne()
    {
        Assert.Equal(1, Helper("Edge", false));
    }

    [Theory]
    [InlineData("chrome", "Chrome")]
    [InlineData("edge", "Edge")]
    public void StartUnpacksTheExtensionAndLoadsItIntoTheNamedBrowser(string argument, string browser)
    {
        string folder = Path.Combine(temp, "Veldeza", "浏览器扩展", "6060700");
        string log = Path.Combine(temp, (browser == "Edge" ? "msedge" : "chrome") + ".log");
        // The second run unpacks over the files of the first.
        for (int run = 0; run < 2; run++)
        {
            Assert.Equal(0, Run(Path.Combine(Root, "stubs", "start"), argument));
            Assert.True(SpinWait.SpinUntil(() => File.Exists(log), 10000));
            Assert.Equal("--load-extension=" + Path.Combine(folder, browser) + "\n", File.ReadAllText(log));
            File.Delete(log);
        }
        Assert.True(File.Exists(Path.Combine(folder, "Edge", "manifest.json")));
        Assert.True(File.Exists(Path.Combine(folder, "Chrome", "manifest.json")));
        Assert.True(File.Exists(Path.Combine(temp, "Veldeza", "安装助手", "InstallExtension.ps1")));
    }
}
