/*
 * Builds the dashboard's bindable state from the stats and config objects returned by the injected
 * services' Load calls. The constructor runs RefreshStats, so all values are loaded once
 * construction finishes. Each later RefreshStats call reloads both sources and overwrites the
 * scalar properties. It rebuilds the folder, filter and log collections by clearing and re-adding,
 * so repeated calls never pile up items.
 */
using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ProjectSaver.Models;
using ProjectSaver.Services;

namespace ProjectSaver.ViewModels
{
    public partial class DashboardViewModel : ObservableObject
    {
        private readonly StatsService _statsService;
        private readonly WatcherService _watcherService;
        private readonly ConfigService _configService;

        [ObservableProperty] private string _systemStatusText = "PROTECTED";
        [ObservableProperty] private string _systemStatusMessage = "Monitoring and Securing 0 Projects";
        [ObservableProperty] private string _headerLastBackupTime = "Last Backup: -";

        public ObservableCollection<WatchedFolder> ActiveFolders { get; } = new();
        public ObservableCollection<ExtensionItem> SmartFilters { get; } = new();

        [ObservableProperty] private double _minFileSizeMB;
        [ObservableProperty] private string _totalSavedGB = "0 GB";
        [ObservableProperty] private int _totalBackups = 0;
        [ObservableProperty] private string _latestBackupTime = "00:00";
        
        [ObservableProperty] private double _totalSavedAngle = 0;
        [ObservableProperty] private double _totalBackupsAngle = 0;
        [ObservableProperty] private double _latestBackupAngle = 0;

        public ObservableCollection<BackupRecord> BackupLogs { get; } = new();

        [ObservableProperty] private bool _systemNotifications = false;
        [ObservableProperty] private bool _cooldownEnabled = true;
        [ObservableProperty] private bool _autoCompressZip = true;
        [ObservableProperty] private bool _timeStamping = true;

        public DashboardViewModel(StatsService statsService, WatcherService watcherService, ConfigService configService)
        {
            _statsService = statsService;
            _watcherService = watcherService;
            _configService = configService;
            
            RefreshStats();
        }

        public void RefreshStats()
        {
            var stats = _statsService.Load();
            var cfg = _configService.Load();

            int activeCount = cfg.WatchedFolders.Count(f => f.IsActive);
            SystemStatusMessage = $"Monitoring and Securing {activeCount} Projects";
            // Minutes since the last backup use Math.Round's default to-even rule, so 90.4 shows
            // 90 and 2.5 shows 2; a null time shows Never.
            HeaderLastBackupTime = stats.LastBackupTime == null ? "Last Backup: Never" : $"Last Backup: {Math.Round((DateTime.Now - stats.LastBackupTime.Value).TotalMinutes)} minutes ago";

            // Folders
            ActiveFolders.Clear();
            // Only active folders are listed, matching the count in the status message.
            foreach (var f in cfg.WatchedFolders)
            {
                if (f.IsActive) ActiveFolders.Add(f);
            }

            // Smart Filters
            SmartFilters.Clear();
            // The filter list always shows exactly these six extensions, each ticked when the
            // config's extension list contains it; configured extensions outside these six are not
            // shown.
            string[] defaultExts = new[] { ".flp", ".als", ".wav", ".psd", ".blend", ".cpp" };
            foreach (var ext in defaultExts)
            {
                SmartFilters.Add(new ExtensionItem { Extension = ext, IsSelected = cfg.FileExtensions.Contains(ext) });
            }
            
            // Bytes become megabytes by dividing by 1048576 (1024 × 1024), so 5242880 gives 5.0.
            MinFileSizeMB = cfg.MinFileSizeBytes / 1048576.0;

            // Gauges
            TotalSavedGB = stats.TotalGBBackedUp.ToString("F1") + " GB";
            TotalBackups = stats.TotalFilesBackedUp;
            LatestBackupTime = stats.LastBackupTime?.ToString("HH:mm") ?? "-";

            // Gauge angles mapping (0-180 degrees)
            TotalSavedAngle = Math.Clamp(stats.TotalGBBackedUp / 100.0 * 180.0, 0, 180);
            // 1000 files fill this gauge, so 250 backups give 45 degrees; like the size gauge
            // above, where 100 GB is full, larger totals clamp at 180.
            TotalBackupsAngle = Math.Clamp(stats.TotalFilesBackedUp / 1000.0 * 180.0, 0, 180);
            
            if (stats.LastBackupTime.HasValue)
            {
                // Age drives the angle: 6 hours gives 45 degrees, over 24 hours clamps at 180, and
                // a future time clamps at 0.
                var hoursAgo = (DateTime.Now - stats.LastBackupTime.Value).TotalHours;
                LatestBackupAngle = Math.Clamp(hoursAgo / 24.0 * 180.0, 0, 180);
            }
            else
            {
                LatestBackupAngle = 0;
            }

            // Logs
            BackupLogs.Clear();
            // Only the first ten records, in stored order, are shown.
            foreach (var l in stats.RecentBackups.Take(10))
            {
                BackupLogs.Add(l);
            }

            SystemNotifications = cfg.NotificationsEnabled;
            // Only the exact lowercase string zip turns this on; other formats or casings leave it
            // off.
            AutoCompressZip = cfg.CompressionFormat == "zip";
            CooldownEnabled = cfg.CooldownMinutes > 0;
        }
    }
}
