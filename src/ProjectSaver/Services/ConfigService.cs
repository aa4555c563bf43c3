/*
 * Keeps the application settings in config.json under the local application data ProjectSaver
 * folder. Load reads and deserialises the file on every call; on first run it creates and saves
 * defaults, and it falls back to defaults without touching the file when the JSON is corrupt. Save
 * and Load share one lock, so within this instance a read never overlaps a write.
 */
using System.IO;
using System.Text.Json;
using ProjectSaver.Models;

namespace ProjectSaver.Services;

public class ConfigService
{
    private readonly string _configPath;
    private readonly object _lock = new();

    /// <summary>
    /// Case-insensitive names let hand-edited files with different capitalisation still load, and
    /// indented output keeps the file readable.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true
    };

    public ConfigService()
    {
        var appData = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ProjectSaver");

        if (!Directory.Exists(appData))
        {
            Directory.CreateDirectory(appData);
        }

        _configPath = Path.Combine(appData, "config.json");
    }

    public AppConfig Load()
    {
        lock (_lock)
        {
            try
            {
                AppConfig result;
                // On first run the defaults are written at once, so later loads read them from
                // disk.
                if (!File.Exists(_configPath))
                {
                    result = AppConfig.CreateDefault();
                    SaveInternal(result);
                }
                else
                {
                    var json = File.ReadAllText(_configPath);
                    var config = JsonSerializer.Deserialize<AppConfig>(json, _jsonOptions);
                    // A file containing just null deserialises to null; it gets defaults here,
                    // which are not saved.
                    result = config ?? AppConfig.CreateDefault();
                }

                // Ensure destination folder exists
                if (!string.IsNullOrEmpty(result.BackupDestination))
                {
                    try
                    {
                        // Creating the destination here lets BackupService write into it; the call
                        // does nothing if the folder already exists.
                        Directory.CreateDirectory(result.BackupDestination);
                    }
                    catch (Exception)
                    {
                        // Unreachable for now (e.g. a removed drive): keep the settings, the backups report it
                    }
                }

                return result;
            }
            catch (JsonException)
            {
                // If config is corrupt, return default
                var defaultConfig = AppConfig.CreateDefault();
                // The corrupt file is left as it is until the next Save overwrites it. Exceptions
                // other than JsonException, such as read errors, propagate to the caller.
                if (!string.IsNullOrEmpty(defaultConfig.BackupDestination))
                {
                    Directory.CreateDirectory(defaultConfig.BackupDestination);
                }
                return defaultConfig;
            }
        }
    }

    public void Save(AppConfig config)
    {
        lock (_lock)
        {
            SaveInternal(config);
        }
    }

    /// <summary>
    /// Callers hold _lock. The directory check covers the app folder being deleted after
    /// construction.
    /// </summary>
    private void SaveInternal(AppConfig config)
    {
        var dir = Path.GetDirectoryName(_configPath);
        if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            Directory.CreateDirectory(dir);

        var json = JsonSerializer.Serialize(config, _jsonOptions);
        File.WriteAllText(_configPath, json);
    }

    public string AppDirectory => Path.GetDirectoryName(_configPath) ?? AppDomain.CurrentDomain.BaseDirectory;
}
