using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Logger;
/// <summary>
/// File logger with a 10 MB cap; the file is cleared once it grows past the cap.
/// Writes only while debug info is enabled — else no-ops silently.
/// </summary>
public class ZENDATRALogger
{
    private const long MaxLogSize = 10 * 1024 * 1024; // 10 MB per file

    private static readonly SemaphoreSlim _writeLock = new(1, 1);
    private static string? _logFilePath;
    private readonly bool _showDebugInfo;

    /// <param name="showDebugInfo">When false, all LogMessageAsync() calls are skipped.</param>
    public ZENDATRALogger(bool showDebugInfo = false)
    {
        _showDebugInfo = showDebugInfo;
    }

    private static string BuildLogFilePath()
    {
        if (_logFilePath == null)
        {
            string safeDir = PluginLog.SystemName
                .Replace(".", "_");
            if (safeDir.Length == 0) safeDir = "BulkOrderProcessing";

            _logFilePath = EngineContext.Current.Resolve<INopFileProvider>().MapPath(
                "~/Plugins/" + safeDir + "/logs/log.txt");
        }
        return _logFilePath;
    }

    /// <summary>
    /// Logs a message. No-ops if debug info is disabled.
    /// </summary>
    public async Task LogMessageAsync(string message)
    {
        try
        {
            if (!_showDebugInfo) return;

            message = string.Format("{0}{1} {2}",
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                Environment.NewLine,
                message);

            await _writeLock.WaitAsync();
            try
            {
                var fileInfo = new FileInfo(BuildLogFilePath());
                if (fileInfo.Exists && fileInfo.Length > MaxLogSize)
                    fileInfo.Delete(); // clear — fresh start on next write

                Directory.CreateDirectory(fileInfo.DirectoryName!);
                using var fs = new FileStream(fileInfo.FullName, FileMode.Append, FileAccess.Write, FileShare.Read);
                using var sw = new StreamWriter(fs);
                await sw.WriteLineAsync(message);
            }
            finally { _writeLock.Release(); }
        }
        catch
        {
            // Never let logging crash the plugin.
        }
    }

    /// <summary>Clears the log file. Acquires _writeLock so no concurrent write can be mid-append.</summary>
    public void ClearLogFile()
    {
        _writeLock.Wait();
        try
        {
            var fileInfo = new FileInfo(BuildLogFilePath());
            if (fileInfo.Exists) fileInfo.Delete();
        }
        catch
        {
            // Silent — never crash plugin for logging failure.
        }
        finally
        {
            _writeLock.Release();
        }
    }

    /// <summary>Returns the absolute path of the log file.</summary>
    public string GetLogFilePath() => BuildLogFilePath();

    /// <summary>Returns log file contents as bytes, or null if file doesn't exist.</summary>
    public async Task<byte[]> ReadAllBytesAsync()
    {
        await _writeLock.WaitAsync();
        try
        {
            var path = BuildLogFilePath();
            if (!File.Exists(path)) return null;
            return await File.ReadAllBytesAsync(path);
        }
        catch
        {
            return null;
        }
        finally
        {
            _writeLock.Release();
        }
    }
}
