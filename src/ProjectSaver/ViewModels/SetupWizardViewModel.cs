/*
 * Drives a five-step first-run wizard, steps 0 to 4, and turns its choices into a new saved
 * configuration. CurrentStep is the only navigation state, and its setter notifies every property
 * that depends on the step, so pages, buttons and titles follow it. Folders, selected extensions,
 * destination, minimum size and archive format are collected along the way. Finish builds an
 * AppConfig from them, with fixed values for the rest, saves it, stores it in Result and raises
 * Finished.
 */
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Windows.Input;
using ProjectSaver.Helpers;
using ProjectSaver.Models;
using ProjectSaver.Services;

namespace ProjectSaver.ViewModels;

/// <summary>
/// A checkbox row for one file extension. Only IsSelected raises change notifications, so changing
/// Extension after binding does not update the view.
/// </summary>
public class ExtensionItem : System.ComponentModel.INotifyPropertyChanged
{
    public string Extension { get; set; } = string.Empty;

    private bool _isSelected;
    public bool IsSelected
    {
        get => _isSelected;
        set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
    }

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
}

/// <summary>
/// Pairs a folder path with an active flag. As with ExtensionItem, only IsActive notifies bindings.
/// </summary>
public class WatchedFolderItem : System.ComponentModel.INotifyPropertyChanged
{
    public string Path { get; set; } = string.Empty;

    private bool _isActive;
    public bool IsActive
    {
        get => _isActive;
        set { _isActive = value; OnPropertyChanged(nameof(IsActive)); }
    }

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
}

public class SetupWizardViewModel : System.ComponentModel.INotifyPropertyChanged
{
    private readonly ConfigService _configService;
    /// <summary>
    /// NextStep and PreviousStep keep this between 0 and 4, but the public CurrentStep setter does
    /// not clamp it.
    /// </summary>
    private int _currentStep;

    /// <summary>
    /// Raised last in Finish, after the config is saved and Result is set.
    /// </summary>
    public event System.Action? Finished;

    // Result config
    public AppConfig? Result { get; private set; }

    // Step 1: Folders
    public ObservableCollection<WatchedFolder> WatchedFolders { get; } = new();

    // Step 2: Extensions
    public ObservableCollection<ExtensionItem> AvailableExtensions { get; } = new();
    private string _customExtension = string.Empty;
    public string CustomExtension
    {
        get => _customExtension;
        set { _customExtension = value; OnPropertyChanged(nameof(CustomExtension)); }
    }

    // Step 3: Settings
    private string _backupDestination;
    public string BackupDestination
    {
        get => _backupDestination;
        set { _backupDestination = value; OnPropertyChanged(nameof(BackupDestination)); }
    }

    /// <summary>
    /// Defaults to 1 MB. The setter also notifies MinFileSizeDisplay because that text is computed
    /// from this value.
    /// </summary>
    private double _minFileSizeMB = 1;
    public double MinFileSizeMB
    {
        get => _minFileSizeMB;
        set { _minFileSizeMB = value; OnPropertyChanged(nameof(MinFileSizeMB)); OnPropertyChanged(nameof(MinFileSizeDisplay)); }
    }

    /// <summary>
    /// F0 rounds to a whole number, so 2.6 shows as "3 MB" while Finish still uses the unrounded
    /// 2.6.
    /// </summary>
    public string MinFileSizeDisplay => $"{_minFileSizeMB:F0} MB";

    private string _compressionFormat = "zip";
    public string CompressionFormat
    {
        get => _compressionFormat;
        set { _compressionFormat = value; OnPropertyChanged(nameof(CompressionFormat)); OnPropertyChanged(nameof(IsZipFormat)); OnPropertyChanged(nameof(IsTarGzFormat)); }
    }

    /// <summary>
    /// These two flags let a pair of radio buttons bind to one string. Setting true writes the
    /// format; setting false is ignored, so clearing one button cannot overwrite the choice made
    /// through its partner.
    /// </summary>
    public bool IsZipFormat
    {
        get => _compressionFormat == "zip";
        set { if (value) CompressionFormat = "zip"; }
    }

    public bool IsTarGzFormat
    {
        get => _compressionFormat == "targz";
        set { if (value) CompressionFormat = "targz"; }
    }

    // Step navigation
    public int CurrentStep
    {
        get => _currentStep;
        // Every step-dependent property is notified here. A new property that depends on the step
        // must be added to this list, or its binding will not update.
        set { _currentStep = value; OnPropertyChanged(nameof(CurrentStep)); OnPropertyChanged(nameof(StepTitle)); OnPropertyChanged(nameof(StepDescription)); OnPropertyChanged(nameof(IsStep0)); OnPropertyChanged(nameof(IsStep1)); OnPropertyChanged(nameof(IsStep2)); OnPropertyChanged(nameof(IsStep3)); OnPropertyChanged(nameof(IsStep4)); OnPropertyChanged(nameof(CanGoBack)); OnPropertyChanged(nameof(CanGoNext)); OnPropertyChanged(nameof(IsLastStep)); }
    }

    /// <summary>
    /// Steps outside 0 to 4 yield an empty title and an empty description.
    /// </summary>
    public string StepTitle => _currentStep switch
    {
        0 => "Welcome! 👋",
        1 => "Folder Selection 📁",
        2 => "File Formats 📋",
        3 => "Backup Settings ⚙️",
        4 => "Summary & Start 🚀",
        _ => ""
    };

    public string StepDescription => _currentStep switch
    {
        0 => "ProjectSaver automatically backs up files in your selected folders.\nLet's get started!",
        1 => "Add the folders you want to watch.\nChanges in these folders will be detected automatically.",
        2 => "Which file formats do you want to back up?\nOnly files with these extensions will be backed up.",
        3 => "Choose where to save the backups and configure your preferences.",
        4 => "Everything is ready! Review your settings and click start.",
        _ => ""
    };

    public bool IsStep0 => _currentStep == 0;
    public bool IsStep1 => _currentStep == 1;
    public bool IsStep2 => _currentStep == 2;
    public bool IsStep3 => _currentStep == 3;
    public bool IsStep4 => _currentStep == 4;
    public bool CanGoBack => _currentStep > 0;
    public bool CanGoNext => _currentStep < 4;
    public bool IsLastStep => _currentStep == 4;

    // Summary properties
    public string SummaryFolderCount => $"{WatchedFolders.Count} folders";
    /// <summary>
    /// The summary strings are computed on read and nothing notifies them when folders or
    /// extensions change, so NextStep raises their notifications on reaching step 4.
    /// </summary>
    public string SummaryExtensionCount => $"{AvailableExtensions.Count(e => e.IsSelected)} formats";
    public string SummaryDestination => BackupDestination;
    public string SummaryMinSize => MinFileSizeDisplay;
    /// <summary>
    /// Any format other than "zip" is shown as TAR.GZ.
    /// </summary>
    public string SummaryFormat => CompressionFormat == "zip" ? "ZIP" : "TAR.GZ";

    // Commands
    public ICommand NextStepCommand { get; }
    public ICommand PreviousStepCommand { get; }
    public ICommand AddFolderCommand { get; }
    public ICommand RemoveFolderCommand { get; }
    public ICommand AddCustomExtensionCommand { get; }
    public ICommand BrowseDestinationCommand { get; }
    public ICommand FinishCommand { get; }

    public SetupWizardViewModel(ConfigService configService)
    {
        _configService = configService;

        // Default destination
        _backupDestination = System.IO.Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "Backups", "ProjectSaver");

        // Initialize available extensions with defaults
        var defaults = new[]
        {
            (".flp", "FL Studio Project"), (".als", "Ableton Project"), (".wav", "WAV Audio"),
            (".mp3", "MP3 Audio"), (".mid", "MIDI"), (".zip", "ZIP Archive"),
            (".rar", "RAR Archive"), (".psd", "Photoshop"), (".ai", "Illustrator"),
            (".blend", "Blender"), (".unity", "Unity"), (".proj", "Project File"),
            (".docx", "Word"), (".xlsx", "Excel"), (".pdf", "PDF")
        };

        foreach (var (ext, desc) in defaults)
        {
            // Six of the fifteen defaults start selected and the rest start unchecked. The
            // descriptions in the tuples are not stored; only the extension reaches ExtensionItem.
            AvailableExtensions.Add(new ExtensionItem
            {
                Extension = ext,
                IsSelected = ext is ".flp" or ".als" or ".wav" or ".mp3" or ".mid" or ".zip"
            });
        }

        // Commands
        NextStepCommand = new RelayCommand(_ => NextStep(), null);
        // Only the back command has a can-execute check. The others pass null, and NextStep guards
        // the upper bound itself.
        PreviousStepCommand = new RelayCommand(_ => PreviousStep(), _ => CanGoBack);
        AddFolderCommand = new RelayCommand(_ => AddFolder(), null);
        // A parameter that is not a WatchedFolder becomes null, and RemoveFolder ignores null.
        RemoveFolderCommand = new RelayCommand(param => RemoveFolder(param as WatchedFolder), null);
        AddCustomExtensionCommand = new RelayCommand(_ => AddCustomExtension(), null);
        BrowseDestinationCommand = new RelayCommand(_ => BrowseDestination(), null);
        FinishCommand = new RelayCommand(_ => Finish(), null);
    }

    private void NextStep()
    {
        if (_currentStep < 4)
        {
            CurrentStep++;
            if (_currentStep == 4) // Summary page - refresh summary properties
            {
                OnPropertyChanged(nameof(SummaryFolderCount));
                OnPropertyChanged(nameof(SummaryExtensionCount));
                OnPropertyChanged(nameof(SummaryDestination));
                OnPropertyChanged(nameof(SummaryMinSize));
                OnPropertyChanged(nameof(SummaryFormat));
            }
        }
    }

    private void PreviousStep()
    {
        if (_currentStep > 0) CurrentStep--;
    }

    private void AddFolder()
    {
        using var dialog = new FolderBrowserDialog
        {
            Description = "Select a folder to watch",
            ShowNewFolderButton = false
        };

        if (dialog.ShowDialog() == DialogResult.OK)
        {
            // Paths are compared case-insensitively, so choosing C:\Music and then c:\music keeps
            // a single entry. A repeated choice is dropped without notice.
            if (!WatchedFolders.Any(f => f.Path.Equals(dialog.SelectedPath, StringComparison.OrdinalIgnoreCase)))
            {
                WatchedFolders.Add(new WatchedFolder
                {
                    Path = dialog.SelectedPath,
                    IsActive = true
                });
            }
        }
    }

    private void RemoveFolder(WatchedFolder? folder)
    {
        if (folder != null) WatchedFolders.Remove(folder);
    }

    private void AddCustomExtension()
    {
        // Turns the input into a lowercase, dot-prefixed extension: " MP3 " becomes ".mp3" and
        // "wav" becomes ".wav". The duplicate check is an exact match, which holds because the
        // defaults are also lowercase. An existing entry keeps its current selection; a new one is
        // added selected. The input box is cleared either way.
        if (string.IsNullOrWhiteSpace(CustomExtension)) return;
        var ext = CustomExtension.Trim();
        if (!ext.StartsWith('.')) ext = "." + ext;
        ext = ext.ToLowerInvariant();
        if (!AvailableExtensions.Any(e => e.Extension == ext))
        {
            AvailableExtensions.Add(new ExtensionItem { Extension = ext, IsSelected = true });
        }
        CustomExtension = string.Empty;
    }

    private void BrowseDestination()
    {
        using var dialog = new FolderBrowserDialog
        {
            Description = "Select the backup destination folder",
            ShowNewFolderButton = true
        };

        if (dialog.ShowDialog() == DialogResult.OK)
        {
            BackupDestination = dialog.SelectedPath;
        }
    }

    private void Finish()
    {
        // Folders are copied into new WatchedFolder objects, so the saved config does not share
        // instances with the bound collection. The size converts as, for example, 1.5 MB × 1024 ×
        // 1024 = 1572864 bytes, with the cast dropping any fraction. Cooldown, notifications and
        // startup get fixed values the wizard does not ask about.
        var config = new AppConfig
        {
            WatchedFolders = WatchedFolders.Select(f => new WatchedFolder
            {
                Path = f.Path,
                IsActive = f.IsActive
            }).ToList(),
            FileExtensions = AvailableExtensions.Where(e => e.IsSelected).Select(e => e.Extension).ToList(),
            BackupDestination = BackupDestination,
            MinFileSizeBytes = (long)(MinFileSizeMB * 1024 * 1024),
            CompressionFormat = CompressionFormat,
            CooldownMinutes = 5,
            NotificationsEnabled = true,
            StartWithWindows = false,
            IsFirstRun = false
        };

        // Ensure backup destination exists
        try { System.IO.Directory.CreateDirectory(config.BackupDestination); } catch { }

        // Because the catch above is empty, a destination that cannot be created does not stop the
        // config from being saved or the wizard from finishing.
        _configService.Save(config);
        // Result is assigned before Finished is raised, so handlers can read it.
        Result = config;
        Finished?.Invoke();
    }

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// Callers in this file pass names with nameof, so the CallerMemberName default applies only
    /// when no argument is given.
    /// </summary>
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
}
