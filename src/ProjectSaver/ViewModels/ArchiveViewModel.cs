/*
 * Lists the recent backups from the stats service. The constructor fills the list once, and the
 * Refresh command reloads it from a fresh Load.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ProjectSaver.Models;
using ProjectSaver.Services;
using System.Collections.ObjectModel;

namespace ProjectSaver.ViewModels;

public partial class ArchiveViewModel : ObservableObject
{
    private readonly StatsService _statsService;

    public ObservableCollection<BackupRecord> Backups { get; } = new();

    public ArchiveViewModel(StatsService statsService)
    {
        _statsService = statsService;
        Refresh();
    }

    [RelayCommand]
    private void Refresh()
    {
        // The list is cleared first so that records from an earlier load are not listed twice.
        Backups.Clear();
        var stats = _statsService.Load();
        foreach (var backup in stats.RecentBackups)
            Backups.Add(backup);
    }
}
