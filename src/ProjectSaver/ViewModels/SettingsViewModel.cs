/*
 * Edits three saved settings and shows a hardware identifier. The constructor copies values from
 * the loaded config into bindable properties. Saving loads the config again, overwrites only those
 * three fields and writes it back, so every other setting in the file is kept as it was.
 */
using System.Windows.Forms;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ProjectSaver.Services;

namespace ProjectSaver.ViewModels;

public partial class SettingsViewModel : ObservableObject
{
    private readonly ConfigService _configService;

    [ObservableProperty]
    private bool _startWithWindows;

    [ObservableProperty]
    private bool _notificationsEnabled;

    [ObservableProperty]
    private string _backupDestination = string.Empty;

    [ObservableProperty]
    private string _hardwareId;

    public SettingsViewModel(ConfigService configService)
    {
        _configService = configService;
        var config = _configService.Load();
        
        StartWithWindows = config.StartWithWindows;
        NotificationsEnabled = config.NotificationsEnabled;
        BackupDestination = config.BackupDestination;

        // The identifier is read once, at construction, and SaveSettings never writes it.
        var security = new SecurityService();
        HardwareId = security.GetHardwareId();
    }

    [RelayCommand]
    private void SaveSettings()
    {
        var config = _configService.Load();
        config.StartWithWindows = StartWithWindows;
        config.NotificationsEnabled = NotificationsEnabled;
        config.BackupDestination = BackupDestination;
        _configService.Save(config);
    }

    [RelayCommand]
    private void BrowseDestination()
    {
        using var dialog = new FolderBrowserDialog()
        {
            Description = "Select the backup destination folder",
            ShowNewFolderButton = true
        };

        // Cancelling the dialog leaves both the destination and the saved config unchanged.
        if (dialog.ShowDialog() == DialogResult.OK)
        {
            BackupDestination = dialog.SelectedPath;
            SaveSettings(); // Auto-save the whole config on browse
        }
    }
}
