/*
 * Drives each view model through its commands as the UI would, then checks the outcome in
 * ConfigService, WatcherService, StatsService or the log file. It covers the setup wizard,
 * main-window navigation and the start/stop toggle, the dashboard and archive, and the folders,
 * rules, settings and logs pages.
 */
using ProjectSaver.Models;
using ProjectSaver.ViewModels;
using Xunit;

namespace ProjectSaver.Tests;

public class ViewModelTests : TestBase
{
    [Fact]
    public void WizardStepsAndFinishSavesTheChosenConfig()
    {
        var wizard = new SetupWizardViewModel(ConfigService);
        var finished = false;
        wizard.Finished += () => finished = true;

        Assert.False(wizard.PreviousStepCommand.CanExecute(null));
        // After one Previous the wizard reports step 3, so step 4 is the last one; the five
        // presses include at least one extra, which must leave the wizard on the last step.
        for (var i = 0; i < 5; i++) wizard.NextStepCommand.Execute(null);
        Assert.True(wizard.IsLastStep);
        Assert.False(wizard.CanGoNext);
        wizard.PreviousStepCommand.Execute(null);
        Assert.True(wizard.IsStep3);
        Assert.Equal("Backup Settings ⚙️", wizard.StepTitle);

        var count = wizard.AvailableExtensions.Count;
        // Only one item may be added: KRA becomes .kra, the blank entry is ignored, the lower-case
        // kra counts as a duplicate, and .psd must stay a single entry.
        foreach (var typed in new[] { "KRA", "  ", "kra", "PSD" })
        {
            wizard.CustomExtension = typed;
            wizard.AddCustomExtensionCommand.Execute(null);
        }
        Assert.Equal(count + 1, wizard.AvailableExtensions.Count);
        Assert.Single(wizard.AvailableExtensions, e => e.Extension == ".psd");

        wizard.WatchedFolders.Add(new WatchedFolder { Path = Watched, IsActive = true });
        wizard.BackupDestination = Destination;
        wizard.MinFileSizeMB = 2;
        wizard.IsTarGzFormat = true;
        wizard.FinishCommand.Execute(null);

        var config = ConfigService.Load();
        Assert.True(finished);
        Assert.False(config.IsFirstRun);
        Assert.Equal(Watched, Assert.Single(config.WatchedFolders).Path);
        // The saved list holds the selected extensions in order, with the added .kra at the end
        // and .psd unselected.
        Assert.Equal([".flp", ".als", ".wav", ".mp3", ".mid", ".zip", ".kra"], config.FileExtensions);
        Assert.Equal(Destination, config.BackupDestination);
        // 2 MB is stored as 2 × 1024 × 1024 = 2,097,152 bytes.
        Assert.Equal(2L * 1024 * 1024, config.MinFileSizeBytes);
        Assert.Equal("targz", config.CompressionFormat);
    }

    [Fact]
    public void MainWindowNavigatesAndTogglesTheWatcher()
    {
        WatcherService.Start();
        // The view model is created after Start, so it must show the running state from the
        // outset.
        var main = new MainViewModel(ConfigService, WatcherService, StatsService, NotificationService);
        Assert.Equal("⏹ Stop", main.ToggleButtonText);
        Assert.Equal("1 folders watched", main.StatusText);

        var pages = new Dictionary<string, Type>
        {
            ["Folders"] = typeof(WatchedFoldersViewModel), ["Rules"] = typeof(BackupRulesViewModel),
            ["Archive"] = typeof(ArchiveViewModel), ["Logs"] = typeof(LogsViewModel),
            ["Settings"] = typeof(SettingsViewModel), ["Dashboard"] = typeof(DashboardViewModel)
        };
        // Each navigation key must swap CurrentView to a view model of the matching type.
        foreach (var (name, type) in pages)
        {
            main.NavigateCommand.Execute(name);
            Assert.IsType(type, main.CurrentView);
        }

        main.ToggleServiceCommand.Execute(null);
        Assert.False(WatcherService.IsRunning);
        Assert.Equal("▶ Start", main.ToggleButtonText);
        // Stopping must switch the button text, the status dot colour and the status text
        // together.
        Assert.Equal("#FAA61A", main.StatusDotColor);
        Assert.Equal("Stopped", main.StatusText);
        main.ToggleServiceCommand.Execute(null);
        Assert.True(WatcherService.IsRunning);
    }

    [Fact]
    public async Task DashboardAndArchiveShowABackup()
    {
        // The archive page is built before the backup and is expected to stay empty until Refresh
        // reloads from StatsService.
        var archive = new ArchiveViewModel(StatsService);
        await BackupService.BackupFileAsync(WriteFile("beat.wav", "drums and bass and more"));

        var dashboard = new DashboardViewModel(StatsService, WatcherService, ConfigService);
        Assert.Equal(1, dashboard.TotalBackups);
        Assert.Equal("beat.wav", Assert.Single(dashboard.BackupLogs).FileName);
        Assert.Equal(Watched, Assert.Single(dashboard.ActiveFolders).Path);
        // Smart filters come preselected from the config's extensions, in config order.
        Assert.Equal([".flp", ".wav"], dashboard.SmartFilters.Where(f => f.IsSelected).Select(f => f.Extension));
        Assert.Equal("Monitoring and Securing 1 Projects", dashboard.SystemStatusMessage);
        // "-" is what the dashboard shows when it has no backup time; after one backup, a real
        // time must appear.
        Assert.NotEqual("-", dashboard.LatestBackupTime);

        Assert.Empty(archive.Backups);
        archive.RefreshCommand.Execute(null);
        Assert.True(Assert.Single(archive.Backups).Success);
    }

    [Fact]
    public void FolderToggleAndRemoveAreSaved()
    {
        var folders = new WatchedFoldersViewModel(ConfigService, WatcherService);
        WatcherService.Start();

        // Deactivating a folder is saved at once and must leave the watcher running.
        folders.ToggleFolderCommand.Execute(folders.WatchedFolders[0]);
        Assert.False(ConfigService.Load().WatchedFolders[0].IsActive);
        Assert.True(WatcherService.IsRunning);

        folders.RemoveFolderCommand.Execute(folders.WatchedFolders[0]);
        Assert.Empty(ConfigService.Load().WatchedFolders);
    }

    [Fact]
    public void RulesAddRemoveAndSave()
    {
        var rules = new BackupRulesViewModel(ConfigService);

        // Input in upper case without a dot is stored as .psd and appended after the existing
        // entries; the input box is then cleared.
        rules.NewExtension = "PSD";
        rules.AddExtensionCommand.Execute(null);
        rules.RemoveExtensionCommand.Execute(".flp");
        Assert.Equal([".wav", ".psd"], ConfigService.Load().FileExtensions);
        Assert.Equal(string.Empty, rules.NewExtension);

        // 3 MB is saved as 3 × 1024 × 1024 = 3,145,728 bytes.
        rules.MinFileSizeMB = 3;
        rules.CooldownMinutes = 10;
        rules.CompressionFormat = "targz";
        rules.SaveRulesCommand.Execute(null);
        var config = ConfigService.Load();
        Assert.Equal(3L * 1024 * 1024, config.MinFileSizeBytes);
        Assert.Equal(10, config.CooldownMinutes);
        Assert.Equal("targz", config.CompressionFormat);
    }

    [Fact]
    public void SettingsAreSaved()
    {
        var settings = new SettingsViewModel(ConfigService);
        Assert.False(string.IsNullOrEmpty(settings.HardwareId));

        settings.NotificationsEnabled = false;
        settings.StartWithWindows = true;
        settings.BackupDestination = Path.Combine(Root, "elsewhere");
        settings.SaveSettingsCommand.Execute(null);

        var config = ConfigService.Load();
        Assert.False(config.NotificationsEnabled);
        Assert.True(config.StartWithWindows);
        Assert.Equal(Path.Combine(Root, "elsewhere"), config.BackupDestination);
    }

    [Fact]
    public void LogsPageReadsTheLinesLogServiceWrites()
    {
        // The window is created before anything is logged, so the Logs page must read the file
        // when it is opened, not when the window is built.
        var main = new MainViewModel(ConfigService, WatcherService, StatsService, NotificationService);
        LogService.LogInfo("ProjectSaver started.");
        LogService.LogBackup(new BackupRecord { SourcePath = "mix.wav", Success = true, DestinationPath = "d.zip" });
        LogService.LogBackup(new BackupRecord { SourcePath = "mix.wav", ErrorMessage = "disk full" });

        main.NavigateCommand.Execute("Logs");
        // Navigating to Logs twice must still show exactly three entries.
        main.NavigateCommand.Execute("Logs");
        var logs = ((LogsViewModel)main.CurrentView).Logs;

        Assert.Equal(["INFO", "SUCCESS", "ERROR"], logs.Select(l => l.Status));
        Assert.Equal(["ℹ\uFE0F", "✅", "❌"], logs.Select(l => l.Icon));
        Assert.Equal("ProjectSaver started.", logs[0].Message);
        // Failed backups are written as BACKUP FAILED, the quoted file name and the error text.
        Assert.Equal("BACKUP FAILED: \"mix.wav\" | Error: disk full", logs[2].Message);
        // Times use the yyyy-MM-dd HH:mm:ss layout.
        Assert.Matches(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}$", logs[0].Time);
    }
}
