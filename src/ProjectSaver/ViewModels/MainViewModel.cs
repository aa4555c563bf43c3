/*
 * Acts as the shell view model. It builds one instance of each page view model up front, swaps
 * CurrentView between them by name, and mirrors the watcher's start/stop state in IsRunning and
 * the status text. The page instances live as long as the shell, so navigating returns to the same
 * objects with their state intact. The dashboard, archive and logs pages are reloaded each time
 * they are shown. Once SubscribeToBackupEvents is called, backup completions are sent to the UI
 * thread to refresh the dashboard and, when it is visible, the archive.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ProjectSaver.Services;

namespace ProjectSaver.ViewModels;

public partial class MainViewModel : ObservableObject
{
    private readonly WatcherService _watcherService;
    private readonly ConfigService _configService;

    // Sub-ViewModels for each page
    private readonly DashboardViewModel _dashboardViewModel;
    private readonly WatchedFoldersViewModel _watchedFoldersViewModel;
    private readonly BackupRulesViewModel _backupRulesViewModel;
    private readonly ArchiveViewModel _archiveViewModel;
    private readonly LogsViewModel _logsViewModel;
    private readonly SettingsViewModel _settingsViewModel;

    /// <summary>
    /// Holds one of the six page view models. The constructor assigns the backing field directly,
    /// so no change notification fires before the view binds.
    /// </summary>
    [ObservableProperty]
    private ObservableObject _currentView;

    /// <summary>
    /// ToggleButtonText and StatusDotColor are computed and have no setters, so these attributes
    /// make their bindings re-read whenever IsRunning changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ToggleButtonText))]
    [NotifyPropertyChangedFor(nameof(StatusDotColor))]
    private bool _isRunning;

    public string ToggleButtonText => IsRunning ? "⏹ Stop" : "▶ Start";
    public string StatusDotColor => IsRunning ? "#43B581" : "#FAA61A";

    [ObservableProperty]
    private string _statusText = "Ready";

    public MainViewModel(
        ConfigService configService,
        WatcherService watcherService,
        StatsService statsService,
        NotificationService notificationService)
    {
        _configService = configService;
        _watcherService = watcherService;

        // Initialize sub-ViewModels
        _dashboardViewModel = new DashboardViewModel(statsService, watcherService, configService);
        _watchedFoldersViewModel = new WatchedFoldersViewModel(configService, watcherService);
        _backupRulesViewModel = new BackupRulesViewModel(configService);
        _archiveViewModel = new ArchiveViewModel(statsService);
        _logsViewModel = new LogsViewModel();
        _settingsViewModel = new SettingsViewModel(configService);

        // Default view
        _currentView = _dashboardViewModel;

        // Check initial state
        IsRunning = _watcherService.IsRunning;

        UpdateStatusText();
    }

    [RelayCommand]
    private void Navigate(string viewName)
    {
        // Unknown names, including null, match the discard arm and fall back to the dashboard
        // instead of leaving the current view in place.
        CurrentView = viewName switch
        {
            "Dashboard" => _dashboardViewModel,
            "Folders" => _watchedFoldersViewModel,
            "Rules" => _backupRulesViewModel,
            "Archive" => _archiveViewModel,
            "Logs" => _logsViewModel,
            "Settings" => _settingsViewModel,
            _ => _dashboardViewModel
        };

        // Refresh data on navigate
        if (CurrentView == _dashboardViewModel)
            _dashboardViewModel.RefreshStats();
        // The archive page is refreshed through its command rather than through a method call.
        if (CurrentView == _archiveViewModel)
            _archiveViewModel.RefreshCommand.Execute(null);
        if (CurrentView == _logsViewModel)
            _logsViewModel.LoadLogs();
    }

    [RelayCommand]
    private void ToggleService()
    {
        // IsRunning is set from the branch taken here, not read back from
        // _watcherService.IsRunning after Start or Stop.
        if (IsRunning)
        {
            _watcherService.Stop();
            IsRunning = false;
        }
        else
        {
            _watcherService.Start();
            IsRunning = true;
        }

        UpdateStatusText();
        _dashboardViewModel.RefreshStats();
    }

    private void UpdateStatusText()
    {
        // Reloads the config on every call so the count matches the saved folder list. Only active
        // folders are counted, so three saved folders with one inactive give "2 folders watched".
        var config = _configService.Load();
        int watchedCount = 0;
        foreach (var f in config.WatchedFolders) if (f.IsActive) watchedCount++;

        StatusText = IsRunning ? $"{watchedCount} folders watched" : "Stopped";
    }

    /// <summary>
    /// Subscribe to backup events to auto-refresh dashboard.
    /// </summary>
    public void SubscribeToBackupEvents(BackupService backupService)
    {
        // The handler goes through the WPF dispatcher before touching bound view models, so it
        // works whichever thread raises the event. When Application.Current is null, nothing is
        // refreshed. Each call adds another handler, so calling this twice refreshes twice per
        // backup.
        backupService.BackupCompleted += (record) =>
        {
            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
            {
                _dashboardViewModel.RefreshStats();
                if (CurrentView == _archiveViewModel)
                    _archiveViewModel.RefreshCommand.Execute(null);
            });
        };
    }
}
