/*
 * Appends timestamped lines to a log file under the user's local application data folder, creating
 * the folder on demand and silently dropping any failure.
 */
using System.IO;
using System.Text;

namespace IpE.Class;

internal static class LogHelper
{
    private static readonly FileInfo LogFile = new(
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "DorsaVia", "IPE", "App.log"));

    internal static void Append(object message)
    {
        try
        {
            if (!LogFile.Directory.Exists)
            {
                LogFile.Directory.Create();
            }

            // Each call opens and closes the file in append mode, and FileShare.Read lets other
            // programs read the log meanwhile.
            using var fs = new FileStream(LogFile.FullName, FileMode.Append, FileAccess.Write, FileShare.Read);
            using var sw = new StreamWriter(fs, Encoding.UTF8);
            sw.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}");
        }
        catch
        {
            // ignored
        }
    }
}
