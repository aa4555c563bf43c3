/*
 * Turns file activity into backups. Start loads the config and attaches a recursive
 * FileSystemWatcher to each active, existing folder, and that watcher's create, change and rename
 * events all go to OnFileChanged. The handler skips directories and paths already being backed up,
 * then awaits BackupService. Start and Stop share one lock, and Restart re-reads the config by
 * stopping and then starting.
 */
using System.Collections.Concurrent;
using System.IO;

namespace ProjectSaver.Services;

public class WatcherService
{
    private readonly BackupService _backupService;
    private readonly ConfigService _configService;
    private readonly List<FileSystemWatcher> _watchers = new();
    /// <summary>
    /// Keys are paths whose backup is currently running, and the byte value is unused.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _inProgress = new();
    private readonly object _lock = new();

    public bool IsRunning { get; private set; }

    public WatcherService(BackupService backupService, ConfigService configService)
    {
        _backupService = backupService;
        _configService = configService;
    }

    public void Start()
    {
        lock (_lock)
        {
            // Prevents a second call from stacking duplicate watchers on the same folders.
            if (IsRunning) return;

            var config = _configService.Load();
            foreach (var folder in config.WatchedFolders)
            {
                // Inactive or missing folders are skipped silently, so a folder created later is
                // only watched after a Restart.
                if (!folder.IsActive || !Directory.Exists(folder.Path)) continue;

                var watcher = new FileSystemWatcher(folder.Path)
                {
                    IncludeSubdirectories = true,
                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size
                };
                watcher.Created += (_, e) => OnFileChanged(e.FullPath);
                watcher.Changed += (_, e) => OnFileChanged(e.FullPath);
                watcher.Renamed += (_, e) => OnFileChanged(e.FullPath);
                watcher.EnableRaisingEvents = true;
                _watchers.Add(watcher);
            }

            IsRunning = true;
        }
    }

    public void Stop()
    {
        lock (_lock)
        {
            foreach (var watcher in _watchers)
            {
                watcher.EnableRaisingEvents = false;
                watcher.Dispose();
            }
            _watchers.Clear();
            IsRunning = false;
        }
    }

    public void Restart()
    {
        Stop();
        Start();
    }

    private async void OnFileChanged(string path)
    {
        // One save raises several events: back up a path only once at a time
        if (Directory.Exists(path) || !_inProgress.TryAdd(path, 0)) return;

        try
        {
            await _backupService.BackupFileAsync(path);
        }
        catch (Exception)
        {
            // async void: an unexpected error must not end the app
        }
        finally
        {
            // Removal happens in finally so that the path is freed even after a failure, and a
            // later save triggers a fresh backup.
            _inProgress.TryRemove(path, out _);
        }
    }
}
