/*
 * Backs the watched-folders screen. It copies the configured folders into an observable collection
 * and exposes add, remove and toggle commands generated by the RelayCommand attribute. Each
 * command edits the collection and then calls Save, which reloads the config, replaces only its
 * folder list, writes it back and restarts the watcher if it is running so the change takes
 * effect.
 */
using System.Collections.ObjectModel;
using System.Windows.Forms;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ProjectSaver.Models;
using ProjectSaver.Services;

namespace ProjectSaver.ViewModels;

public partial class WatchedFoldersViewModel : ObservableObject
{
    private readonly ConfigService _configService;
    private readonly WatcherService _watcherService;

    public ObservableCollection<WatchedFolder> WatchedFolders { get; } = new();

    public WatchedFoldersViewModel(ConfigService configService, WatcherService watcherService)
    {
        _configService = configService;
        _watcherService = watcherService;
        LoadFolders();
    }

    private void LoadFolders()
    {
        WatchedFolders.Clear();
        var config = _configService.Load();
        foreach (var folder in config.WatchedFolders)
        {
            WatchedFolders.Add(folder);
        }
    }

    [RelayCommand]
    private void AddFolder()
    {
        using var dialog = new FolderBrowserDialog
        {
            Description = "Select a folder to watch",
            ShowNewFolderButton = false
        };

        if (dialog.ShowDialog() == DialogResult.OK)
        {
            // The duplicate check ignores case, so picking an already watched folder again does
            // nothing.
            var existing = WatchedFolders.Any(f => f.Path.Equals(dialog.SelectedPath, StringComparison.OrdinalIgnoreCase));
            if (!existing)
            {
                WatchedFolders.Add(new WatchedFolder
                {
                    Path = dialog.SelectedPath,
                    IsActive = true
                });
                Save();
            }
        }
    }

    [RelayCommand]
    private void RemoveFolder(WatchedFolder folder)
    {
        // A binding can pass null as the command parameter.
        if (folder is null) return;
        WatchedFolders.Remove(folder);
        Save();
    }

    [RelayCommand]
    private void ToggleFolder(WatchedFolder folder)
    {
        if (folder is null) return;
        // Changes the same object held in the collection, so Save writes the new state.
        folder.IsActive = !folder.IsActive;
        Save();

        // Force UI refresh
        var idx = WatchedFolders.IndexOf(folder);
        if (idx >= 0) WatchedFolders[idx] = folder;
    }

    private void Save()
    {
        // Reloading here keeps any other settings changed elsewhere since this view model was
        // built.
        var config = _configService.Load();
        // ToList copies the folders, so later edits to the collection do not alter the saved
        // config object.
        config.WatchedFolders = WatchedFolders.ToList();
        _configService.Save(config);

        // Restart watcher if running
        if (_watcherService.IsRunning)
        {
            _watcherService.Restart();
        }
    }
}
