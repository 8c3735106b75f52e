using System;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

internal static class InstallerEntry
{
    private const string Title = "安装领航浏览器扩展";

    [DllImport("user32.dll")]
    private static extern IntPtr GetForegroundWindow();

    [STAThread]
    private static int Main(string[] args)
    {
        // Captured before this process shows any window, so it is the window that was in front at
        // launch; it is handed to the helper as -BrowserWindowHandle.
        IntPtr foregroundWindow = GetForegroundWindow();
        bool ownerMutex;
        // Local scope limits the single-instance check to the current session.
        using (Mutex mutex = new Mutex(true, "Local\\Veldeza.BrowserExtensionSetup", out ownerMutex))
        {
            if (!ownerMutex)
            {
                MessageBox.Show("安装助手已经打开。", Title);
                return 2;
            }
            try
            {
                string browser = "Auto";
                // Anything other than exactly one "edge" or "chrome" argument leaves Auto.
                if (args.Length == 1 && args[0].Equals("edge", StringComparison.OrdinalIgnoreCase)) browser = "Edge";
                if (args.Length == 1 && args[0].Equals("chrome", StringComparison.OrdinalIgnoreCase)) browser = "Chrome";
                string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string folder = Path.Combine(local, "Veldeza", "浏览器扩展", "6060700");
                string script = Path.Combine(local, "Veldeza", "安装助手", "InstallExtension.ps1");
                Extract(folder, script);
                string powershell = Path.Combine(Environment.SystemDirectory, "WindowsPowerShell\\v1.0\\powershell.exe");
                ProcessStartInfo info = new ProcessStartInfo(powershell);
                info.UseShellExecute = false;
                info.CreateNoWindow = true;
                info.Arguments = "-NoProfile -STA -ExecutionPolicy RemoteSigned -File \"" + script + "\" -ExtensionPath \"" + folder + "\" -Browser " + browser + " -BrowserWindowHandle " + foregroundWindow.ToInt64().ToString(CultureInfo.InvariantCulture);
                using (Process process = Process.Start(info))
                {
                    process.WaitForExit();
                    // Only exit code 1 gets the manual-load hint; other codes pass through
                    // silently.
                    if (process.ExitCode == 1)
                    {
                        MessageBox.Show("安装助手未能启动。请在浏览器扩展管理页选择「加载解压缩的扩展」，再选择对应浏览器文件夹。\n\n" + folder, Title);
                    }
                    return process.ExitCode;
                }
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message, Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 1;
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }
    }

    private static Stream Resource(string name)
    {
        Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
        if (stream == null) throw new InvalidDataException("安装包缺少组件，请重新下载。");
        return stream;
    }

    private static void Extract(string folder, string script)
    {
        // The trailing separator keeps the prefix check below from accepting a sibling folder such
        // as "6060700x".
        string root = Path.GetFullPath(folder) + Path.DirectorySeparatorChar;
        using (Stream source = Resource("VeldezaExtension.zip"))
        using (ZipArchive archive = new ZipArchive(source, ZipArchiveMode.Read))
        {
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                // Directory entries have an empty Name; Put creates folders as files need them.
                if (entry.Name.Length == 0) continue;
                if (!entry.FullName.StartsWith("Edge/", StringComparison.Ordinal)
                    && !entry.FullName.StartsWith("Chrome/", StringComparison.Ordinal)) throw new InvalidDataException("安装包包含未知组件。");
                string output = Path.GetFullPath(Path.Combine(folder, entry.FullName));
                // Rejects entries such as "Edge/../../x" whose resolved path leaves the extension
                // folder.
                if (!output.StartsWith(root, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("安装包包含无效路径。");
                using (Stream content = entry.Open()) Put(output, content);
            }
        }
        using (Stream helper = Resource("InstallExtension.ps1")) Put(script, helper);
    }

    private static void Put(string path, Stream stream)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // Writing to a unique temp file first means an existing file is never left half-written;
        // the finally removes the temp file if the copy or swap fails.
        string temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            using (FileStream output = File.Create(temp)) stream.CopyTo(output);
            // File.Replace needs the target to exist and File.Move needs it absent.
            if (File.Exists(path)) File.Replace(temp, path, null);
            else File.Move(temp, path);
        }
        finally
        {
            if (File.Exists(temp)) File.Delete(temp);
        }
    }
}
