/*
 * Appends timestamped lines with a level tag to backup_log.txt under the local application data
 * ProjectSaver folder. Every write goes through WriteEntry, which holds a lock, rotates the file
 * when it is over 10 MB and swallows any failure, so WriteEntry itself never throws. Rotation
 * keeps one previous file: the old copy is deleted and the current log is renamed to it.
 */
using System.IO;
using ProjectSaver.Models;

namespace ProjectSaver.Services;

public class LogService
{
    private readonly string _logPath;
    private readonly string _oldLogPath;
    private const long MaxLogSizeBytes = 10 * 1024 * 1024; // 10MB
    private readonly object _lock = new();

    public LogService()
    {
        var appData = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ProjectSaver");

        if (!Directory.Exists(appData))
            Directory.CreateDirectory(appData);

        _logPath = Path.Combine(appData, "backup_log.txt");
        _oldLogPath = Path.Combine(appData, "backup_log_old.txt");
    }

    /// <summary>
    /// Success lines show both sizes and the duration in seconds to one decimal, so 0.42 s prints
    /// as 0.4s. Failure lines carry only the error message.
    /// </summary>
    public void LogBackup(BackupRecord record)
    {
        var origFmt = BackupStats.FormatSize(record.OriginalSizeBytes);
        var compFmt = BackupStats.FormatSize(record.CompressedSizeBytes);

        string message;
        if (record.Success)
        {
            message = $"BACKUP SUCCESSFUL: \"{record.FileName}\" ({origFmt} → {compFmt}) " +
                      $"Duration: {record.Duration.TotalSeconds:F1}s | Dest: {record.DestinationPath}";
        }
        else
        {
            message = $"BACKUP FAILED: \"{record.FileName}\" | Error: {record.ErrorMessage}";
        }

        WriteEntry(record.Success ? "SUCCESS" : "ERROR", message);
    }

    public void LogError(string message, Exception? ex = null)
    {
        // Only the exception message is kept, not its type or stack trace.
        var fullMessage = ex != null ? $"{message} | Exception: {ex.Message}" : message;
        WriteEntry("ERROR", fullMessage);
    }

    public void LogInfo(string message)
    {
        WriteEntry("INFO", message);
    }

    private void WriteEntry(string level, string message)
    {
        lock (_lock)
        {
            try
            {
                // The size is checked before appending, so the live file can end up one line over
                // 10 MB until the next write moves it aside.
                RotateIfNeeded();

                var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                var line = $"[{timestamp}] [{level}] {message}{Environment.NewLine}";
                File.AppendAllText(_logPath, line);
            }
            catch (Exception)
            {
                // Silently ignore logging failures
            }
        }
    }

    private void RotateIfNeeded()
    {
        try
        {
            if (!File.Exists(_logPath)) return;

            var info = new FileInfo(_logPath);
            if (info.Length > MaxLogSizeBytes)
            {
                // File.Move fails if the target exists, so the previous copy is deleted first.
                if (File.Exists(_oldLogPath))
                    File.Delete(_oldLogPath);
                File.Move(_logPath, _oldLogPath);
            }
        }
        catch (Exception)
        {
            // Ignore rotation failures
        }
    }

    public string LogFilePath => _logPath;
}
