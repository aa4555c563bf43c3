/*
 * Persists cumulative backup statistics as stats.json in the local application data ProjectSaver
 * folder. RecordBackup does its read-modify-write under the lock, so concurrent backups in this
 * instance do not lose each other's updates. Any read failure, whether the file is missing,
 * unreadable or corrupt, yields a fresh BackupStats, and write failures are ignored. After a
 * corrupt read, the next record therefore overwrites the file with stats counting from that
 * record.
 */
using System.IO;
using System.Text.Json;
using ProjectSaver.Models;

namespace ProjectSaver.Services;

public class StatsService
{
    private readonly string _statsPath;
    private readonly object _lock = new();

    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true
    };

    public StatsService()
    {
        var appData = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ProjectSaver");

        if (!Directory.Exists(appData))
            Directory.CreateDirectory(appData);

        _statsPath = Path.Combine(appData, "stats.json");
    }

    public BackupStats Load()
    {
        lock (_lock)
        {
            try
            {
                if (!File.Exists(_statsPath))
                    return new BackupStats();

                var json = File.ReadAllText(_statsPath);
                return JsonSerializer.Deserialize<BackupStats>(json, _jsonOptions) ?? new BackupStats();
            }
            catch (Exception)
            {
                return new BackupStats();
            }
        }
    }

    /// <summary>
    /// Replaces the whole file with the given stats rather than merging them.
    /// </summary>
    public void Save(BackupStats stats)
    {
        lock (_lock)
        {
            try
            {
                var json = JsonSerializer.Serialize(stats, _jsonOptions);
                File.WriteAllText(_statsPath, json);
            }
            catch (Exception)
            {
                // Silently ignore save failures
            }
        }
    }

    /// <summary>
    /// Holding the lock across load, AddRecord and save makes the update atomic against other calls
    /// on this instance. The Internal helpers do the same I/O as Load and Save but without taking
    /// the lock.
    /// </summary>
    public void RecordBackup(BackupRecord record)
    {
        lock (_lock)
        {
            var stats = LoadInternal();
            stats.AddRecord(record);
            SaveInternal(stats);
        }
    }

    private BackupStats LoadInternal()
    {
        try
        {
            if (!File.Exists(_statsPath))
                return new BackupStats();

            var json = File.ReadAllText(_statsPath);
            return JsonSerializer.Deserialize<BackupStats>(json, _jsonOptions) ?? new BackupStats();
        }
        catch { return new BackupStats(); }
    }

    private void SaveInternal(BackupStats stats)
    {
        try
        {
            var json = JsonSerializer.Serialize(stats, _jsonOptions);
            File.WriteAllText(_statsPath, json);
        }
        catch { }
    }
}
