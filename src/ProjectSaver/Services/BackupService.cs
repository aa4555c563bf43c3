/*
 * Backs up one changed file per call. BackupFileAsync first filters the file by extension, then
 * waits for other programs to release it, and skips it if it is missing, too small or backed up
 * too recently. Otherwise it compresses the file into a year/month folder under the configured
 * destination and hashes the archive. Every attempt that gets past those checks produces a
 * BackupRecord, successful or failed, which is logged, added to the stats, optionally shown as a
 * toast and raised through BackupCompleted. The destination lock only guards picking a unique file
 * name, so compression of different files can run in parallel.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using ProjectSaver.Models;

namespace ProjectSaver.Services;

public class BackupService
{
    private readonly ConfigService _configService;
    private readonly LogService _logService;
    private readonly StatsService _statsService;
    private readonly NotificationService _notificationService;
    /// <summary>
    /// Holds the last successful backup time per lower-cased full path, in memory only. It is
    /// written only after success, so a failed backup starts no cooldown and the next change
    /// retries at once.
    /// </summary>
    private readonly ConcurrentDictionary<string, DateTime> _cooldownTracker = new();
    /// <summary>
    /// Serialises the exists-check and placeholder creation for destination names across concurrent
    /// calls.
    /// </summary>
    private readonly object _destinationLock = new();

    /// <summary>
    /// Raised for both successful and failed records, after logging and stats are written. It is
    /// not raised when the method returns null.
    /// </summary>
    public event Action<BackupRecord>? BackupCompleted;

    public BackupService(
        ConfigService configService,
        LogService logService,
        StatsService statsService,
        NotificationService notificationService)
    {
        _configService = configService;
        _logService = logService;
        _statsService = statsService;
        _notificationService = notificationService;
    }

    /// <summary>
    /// Reloads the config on every call, so edits to filters, cooldown or destination apply to the
    /// next file without a restart. Returns null when the file is filtered out, locked, missing,
    /// too small or in cooldown; otherwise it returns a record whose Success flag tells the
    /// outcome.
    /// </summary>
    public async Task<BackupRecord?> BackupFileAsync(string filePath)
    {
        var config = _configService.Load();
        var fileName = Path.GetFileName(filePath);
        var extension = Path.GetExtension(filePath).ToLowerInvariant();

        // Check if extension is in filter list
        if (config.FileExtensions.Count > 0 &&
            !config.FileExtensions.Any(ext => ext.Equals(extension, StringComparison.OrdinalIgnoreCase)))
        {
            // An empty list lets every extension through. A file with no extension has an empty
            // extension string, so it passes only when the list is empty.
            return null;
        }

        // Wait for file to be released
        if (!await WaitForFileReady(filePath))
        {
            // WaitForFileReady has already retried for about five seconds before this is logged.
            _logService.LogError($"File is inaccessible: {fileName}");
            return null;
        }

        var fileInfo = new FileInfo(filePath);

        // Skip missing or too small files
        if (!fileInfo.Exists || fileInfo.Length < config.MinFileSizeBytes) return null;

        // Check cooldown
        var normalizedPath = Path.GetFullPath(filePath).ToLowerInvariant();
        // Lower-casing the full path makes different spellings of one file share an entry. With
        // CooldownMinutes = 5, a backup finished at 10:00 makes a change at 10:03 return null,
        // while one at 10:06 is backed up. The window counts from when the previous backup
        // finished.
        if (_cooldownTracker.TryGetValue(normalizedPath, out var lastBackup))
        {
            if (DateTime.Now - lastBackup < TimeSpan.FromMinutes(config.CooldownMinutes))
            {
                return null; // Still in cooldown
            }
        }

        // The timing covers compression and hashing, not the waiting and filtering before it.
        var sw = Stopwatch.StartNew();
        var record = new BackupRecord
        {
            SourcePath = filePath,
            OriginalSizeBytes = fileInfo.Length,
            BackupTime = DateTime.Now
        };

        try
        {
            // Create date-based subfolder
            var now = DateTime.Now;
            // Gives destination\yyyy\MM, with a two-digit month so the folders sort in order.
            var yearMonth = Path.Combine(
                config.BackupDestination,
                now.ToString("yyyy"),
                now.ToString("MM"));

            Directory.CreateDirectory(yearMonth);

            // Generate destination filename
            var nameWithoutExt = Path.GetFileNameWithoutExtension(filePath);
            // The timestamp has one-second resolution, so two backups of one name within a second
            // would collide; the suffix loop below handles that. For example, report.docx becomes
            // report_yyyyMMdd_HHmmss.zip.
            var timestamp = now.ToString("yyyyMMdd_HHmmss");
            // Any value other than exactly "targz" selects zip.
            var ext = config.CompressionFormat == "targz" ? ".tar.gz" : ".zip";
            var destFileName = $"{nameWithoutExt}_{timestamp}{ext}";
            var destPath = Path.Combine(yearMonth, destFileName);
            // Creating the empty file inside the lock reserves the name. Another call that checks
            // File.Exists afterwards moves on to the next suffix, and the compressor later
            // overwrites the placeholder with FileMode.Create.
            lock (_destinationLock)
            {
                // A name already backed up in this second gets _2, _3, ...; the empty file holds the name
                for (var n = 2; File.Exists(destPath); n++)
                    destPath = Path.Combine(yearMonth, $"{nameWithoutExt}_{timestamp}_{n}{ext}");
                File.Create(destPath).Dispose();
            }

            // Compression runs outside the lock, so a slow file does not block name selection for
            // others.
            if (config.CompressionFormat == "targz")
            {
                await CompressTarGzAsync(filePath, destPath);
            }
            else
            {
                await CompressZipAsync(filePath, destPath);
            }

            // Calculate checksum
            var checksum = await CalculateChecksumAsync(destPath);

            sw.Stop();

            // The size is read after the compression streams are closed, so it reflects the
            // finished archive.
            var destInfo = new FileInfo(destPath);
            record.DestinationPath = destPath;
            record.CompressedSizeBytes = destInfo.Length;
            record.Duration = sw.Elapsed;
            record.Success = true;
            record.Checksum = checksum;

            // Record cooldown
            _cooldownTracker[normalizedPath] = DateTime.Now;

            // Log
            _logService.LogBackup(record);

            // Stats
            _statsService.RecordBackup(record);

            // Notify
            if (config.NotificationsEnabled)
            {
                _notificationService.NotifyBackupComplete(
                    fileName, record.OriginalSizeBytes, record.CompressedSizeBytes, destPath);
            }

            BackupCompleted?.Invoke(record);
            return record;
        }
        catch (Exception ex)
        {
            // When the failure happens during folder creation, compression or hashing,
            // DestinationPath and CompressedSizeBytes are still unset, and the log line shows only
            // the error.
            sw.Stop();
            record.Success = false;
            record.ErrorMessage = ex.Message;
            record.Duration = sw.Elapsed;

            _logService.LogBackup(record);
            _statsService.RecordBackup(record);

            if (config.NotificationsEnabled)
            {
                _notificationService.NotifyError(fileName, ex.Message);
            }

            BackupCompleted?.Invoke(record);
            return record;
        }
    }

    /// <summary>
    /// Makes up to maxAttempts checks with delayMs between them, plus one final check. With the
    /// defaults, a held file is checked 11 times over about five seconds.
    /// </summary>
    private static async Task<bool> WaitForFileReady(string path, int maxAttempts = 10, int delayMs = 500)
    {
        for (int i = 0; i < maxAttempts; i++)
        {
            if (IsFileReady(path)) return true;
            await Task.Delay(delayMs);
        }
        return IsFileReady(path);
    }

    /// <summary>
    /// Ready means the file can be opened for reading while sharing only with readers, so a program
    /// still writing it causes an IOException. A file that no longer exists throws
    /// FileNotFoundException, which is an IOException, so it also counts as not ready.
    /// </summary>
    private static bool IsFileReady(string path)
    {
        try
        {
            using var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            return true;
        }
        catch (IOException)
        {
            return false;
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>
    /// Stores the file as a single entry named after the source, with no folder path, and runs on
    /// the thread pool so the caller is not blocked.
    /// </summary>
    private static async Task CompressZipAsync(string sourcePath, string destPath)
    {
        await Task.Run(() =>
        {
            using var zipStream = new FileStream(destPath, FileMode.Create);
            using var archive = new ZipArchive(zipStream, ZipArchiveMode.Create);
            archive.CreateEntryFromFile(sourcePath, Path.GetFileName(sourcePath), CompressionLevel.Optimal);
        });
    }

    private static async Task CompressTarGzAsync(string sourcePath, string destPath)
    {
        await Task.Run(() =>
        {
            using var outStream = new FileStream(destPath, FileMode.Create);
            using var gzipStream = new GZipStream(outStream, CompressionLevel.Optimal);
            using var inStream = File.OpenRead(sourcePath);

            // Compress the raw content with gz, without a tar header
            inStream.CopyTo(gzipStream);
        });
    }

    /// <summary>
    /// Hashes the compressed archive, not the source, so the checksum matches the stored backup;
    /// the result is 64 lower-case hex characters.
    /// </summary>
    private static async Task<string> CalculateChecksumAsync(string filePath)
    {
        return await Task.Run(() =>
        {
            using var sha256 = SHA256.Create();
            using var stream = File.OpenRead(filePath);
            var hash = sha256.ComputeHash(stream);
            return Convert.ToHexString(hash).ToLowerInvariant();
        });
    }
}
