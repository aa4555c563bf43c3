/*
 * Gives each test a fresh temporary root, the app's services wired together on it, and a saved
 * config that watches one folder for .flp and .wav files.
 */
using ProjectSaver.Models;
using ProjectSaver.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProjectSaver.Tests;

// Each test keeps the app's files (LocalApplicationData = $XDG_DATA_HOME, UserProfile = $HOME) in its own temp folder.
public abstract class TestBase : IDisposable
{
    protected readonly string Root = Directory.CreateTempSubdirectory("projectsaver-").FullName;
    protected readonly string Watched;
    protected readonly string Destination;
    protected readonly ConfigService ConfigService;
    protected readonly LogService LogService;
    protected readonly StatsService StatsService;
    protected readonly NotificationService NotificationService;
    protected readonly BackupService BackupService;
    protected readonly WatcherService WatcherService;

    protected TestBase()
    {
        // Set before any service is created, so paths the services resolve from these variables
        // land under Root.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
        Environment.SetEnvironmentVariable("HOME", Root);
        Watched = Directory.CreateDirectory(Path.Combine(Root, "watched")).FullName;
        // Only a path here; nothing in this class creates the folder.
        Destination = Path.Combine(Root, "backups");

        // Joined as App.InitializeServices joins them
        ConfigService = new ConfigService();
        LogService = new LogService();
        StatsService = new StatsService();
        NotificationService = new NotificationService();
        BackupService = new BackupService(ConfigService, LogService, StatsService, NotificationService);
        WatcherService = new WatcherService(BackupService, ConfigService);

        // A 10-byte minimum and a 5-minute cooldown let tests choose contents that pass or fail
        // each rule.
        ConfigService.Save(new AppConfig
        {
            WatchedFolders = [new WatchedFolder { Path = Watched, IsActive = true }],
            FileExtensions = [".flp", ".wav"],
            BackupDestination = Destination,
            MinFileSizeBytes = 10,
            CooldownMinutes = 5,
            CompressionFormat = "zip",
            NotificationsEnabled = true
        });
    }

    protected string WriteFile(string name, string content)
    {
        var path = Path.Combine(Watched, name);
        File.WriteAllText(path, content);
        return path;
    }

    public void Dispose()
    {
        // Delete errors are swallowed so that cleanup can never fail a test.
        WatcherService.Stop();
        try { Directory.Delete(Root, true); } catch { }
    }
}
