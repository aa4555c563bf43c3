/*
 * Edits the backup rules: file extensions, minimum size, cooldown and compression format.
 * LoadRules copies them from the saved config into bindable properties. SaveRules writes them back
 * over a freshly loaded config. Adding or removing an extension saves at once, while the other
 * fields are saved only when SaveRules runs.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ProjectSaver.Models;
using ProjectSaver.Services;
using System.Collections.ObjectModel;
using System.Linq;

namespace ProjectSaver.ViewModels;

public partial class BackupRulesViewModel : ObservableObject
{
    private readonly ConfigService _configService;

    public ObservableCollection<string> FileExtensions { get; } = new();

    [ObservableProperty]
    private string _newExtension = string.Empty;

    [ObservableProperty]
    private double _minFileSizeMB;

    [ObservableProperty]
    private int _cooldownMinutes;

    [ObservableProperty]
    private string _compressionFormat = "zip";

    public BackupRulesViewModel(ConfigService configService)
    {
        _configService = configService;
        LoadRules();
    }

    private void LoadRules()
    {
        var config = _configService.Load();
        FileExtensions.Clear();
        foreach (var ext in config.FileExtensions)
            FileExtensions.Add(ext);
        // Bytes are shown as megabytes. For example, 5242880 bytes becomes 5.0.
        MinFileSizeMB = config.MinFileSizeBytes / (1024.0 * 1024.0);
        CooldownMinutes = config.CooldownMinutes;
        CompressionFormat = config.CompressionFormat;
    }

    [RelayCommand]
    private void SaveRules()
    {
        // The config is loaded again rather than rebuilt, so any settings this view does not edit
        // keep their stored values.
        var config = _configService.Load();
        config.FileExtensions = FileExtensions.ToList();
        // The cast truncates toward zero. For example, 1.5 MB becomes 1572864 bytes.
        config.MinFileSizeBytes = (long)(MinFileSizeMB * 1024 * 1024);
        config.CooldownMinutes = CooldownMinutes;
        config.CompressionFormat = CompressionFormat;
        _configService.Save(config);
    }

    [RelayCommand]
    private void AddExtension()
    {
        if (string.IsNullOrWhiteSpace(NewExtension)) return;
        // Input is normalised to a trimmed, dot-prefixed, lower-case form. For example, " JS "
        // becomes ".js". This lets the duplicate check below catch case and dot variants.
        var ext = NewExtension.Trim();
        if (!ext.StartsWith('.'))
            ext = "." + ext;
        ext = ext.ToLowerInvariant();
        if (!FileExtensions.Contains(ext))
        {
            FileExtensions.Add(ext);
            SaveRules();
        }
        // The input box is cleared even when the extension was a duplicate and nothing was saved.
        NewExtension = string.Empty;
    }

    [RelayCommand]
    private void RemoveExtension(string ext)
    {
        if (ext != null)
        {
            FileExtensions.Remove(ext);
            SaveRules();
        }
    }
}
