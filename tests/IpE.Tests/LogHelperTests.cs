/*
 * Tests LogHelper.Append against the real log file under local application data. An appended
 * message must be the last line, after a bracketed timestamp. A write made while the file is
 * locked must be dropped without throwing.
 */
using IpE.Class;

namespace IpE.Tests;

public class LogHelperTests
{
    private static readonly string LogPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DorsaVia", "IPE", "App.log");

    [Fact]
    public void AppendWritesTimestampedMessageAsLastLine()
    {
        var message = "TEST_" + Guid.NewGuid();

        LogHelper.Append(message);

        Assert.Matches(@"^\[\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\] " + message + "$", File.ReadLines(LogPath).Last());
    }

    [Fact]
    public void AppendSwallowsALockedLog()
    {
        LogHelper.Append("TEST_BEFORE_LOCK");
        var message = "TEST_" + Guid.NewGuid();

        // FileShare.None makes Append's own open of the log fail, so its message must be absent
        // afterwards.
        using (new FileStream(LogPath, FileMode.Open, FileAccess.Read, FileShare.None))
        {
            LogHelper.Append(message);
        }

        Assert.DoesNotContain(message, File.ReadAllText(LogPath));
    }
}
