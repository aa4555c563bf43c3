/*
 * Holds the app's settings as plain settable properties. CreateDefault builds a first-run instance
 * whose backup destination is a Backups\ProjectSaver folder under the user profile.
 */
using System.IO;

namespace ProjectSaver.Models;

public class AppConfig
{
    public bool IsFirstRun { get; set; }
    public List<WatchedFolder> WatchedFolders { get; set; } = new();
    public List<string> FileExtensions { get; set; } = new();
    public string BackupDestination { get; set; } = string.Empty;
    public long MinFileSizeBytes { get; set; }
    public int CooldownMinutes { get; set; }
    public string CompressionFormat { get; set; } = "zip";
    public bool NotificationsEnabled { get; set; }
    public bool StartWithWindows { get; set; }

    /// <summary>
    /// Only the listed properties are set here, so the watched folders and extensions start empty,
    /// and MinFileSizeBytes and StartWithWindows keep their zero or false defaults.
    /// </summary>
    public static AppConfig CreateDefault() => new()
    {
        IsFirstRun = true,
        BackupDestination = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Backups", "ProjectSaver"),
        CompressionFormat = "zip",
        CooldownMinutes = 5,
        NotificationsEnabled = true
    };
}
