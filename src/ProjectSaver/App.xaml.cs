/*
 * Runs ProjectSaver as a tray-resident backup app. It builds the services once, then either shows
 * a modal setup wizard on first run or starts folder watching and opens the main window. The
 * backup service is built on the config, log, stats and notification services, and the watcher on
 * the backup and config services, so the construction order matters. The same instances are shared
 * with the wizard, the main window and the tray menu handlers, which reload the config on each
 * click rather than caching it. A cancelled wizard, the tray Exit item and a normal exit all end
 * in Shutdown, which raises OnExit.
 */
using System.Windows;
using System.Windows.Controls;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Diagnostics;
using WinForms = System.Windows.Forms;
using ProjectSaver.Services;
using ProjectSaver.Views;

namespace ProjectSaver;

public partial class App : Application
{
    /// <summary>
    /// Assigned in InitializeServices before any other startup step, which is why later code uses
    /// the null-forgiving operator on these fields.
    /// </summary>
    private ConfigService? _configService;
    private LogService? _logService;
    private StatsService? _statsService;
    private NotificationService? _notificationService;
    private BackupService? _backupService;
    private WatcherService? _watcherService;
    private WinForms.NotifyIcon? _trayIcon;
    private MainWindow? _mainWindow;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Services must exist before the tray menu is built, because the menu's click handlers
        // read them.
        InitializeServices();
        BuildTrayIcon();

        // Check first run
        var config = _configService!.Load();
        if (config.IsFirstRun)
        {
            ShowSetupWizard();
        }
        else
        {
            StartWatching();
            ShowMainWindow();
        }
    }

    private void InitializeServices()
    {
        _configService = new ConfigService();
        _logService = new LogService();
        _statsService = new StatsService();
        _notificationService = new NotificationService();
        _backupService = new BackupService(_configService, _logService, _statsService, _notificationService);
        _watcherService = new WatcherService(_backupService, _configService);

        _logService.LogInfo("ProjectSaver started.");
    }

    private void ShowSetupWizard()
    {
        var wizard = new SetupWizard(_configService!);
        if (wizard.ShowDialog() == true)
        {
            _logService!.LogInfo("Setup wizard completed.");
            StartWatching();
            ShowMainWindow();
        }
        else
        {
            // A cancelled or closed wizard ends the app without starting the watcher or opening
            // the main window.
            Shutdown();
        }
    }

    private void ShowMainWindow()
    {
        _mainWindow = new MainWindow(_configService!, _watcherService!, _statsService!, _notificationService!, _backupService!);
        _mainWindow.Show();
    }

    private void StartWatching()
    {
        var config = _configService!.Load();
        // With no folders configured, the watcher stays stopped and no start notice appears. The
        // reported count covers only active folders: 3 folders with 2 active reports 2.
        if (config.WatchedFolders.Count > 0)
        {
            _watcherService!.Start();
            var activeCount = config.WatchedFolders.Count(f => f.IsActive);
            _notificationService!.NotifyServiceStarted(activeCount);
            _logService!.LogInfo($"{activeCount} folders are now being watched.");
        }
    }

    private void BuildTrayIcon()
    {
        _trayIcon = new WinForms.NotifyIcon
        {
            Icon = SystemIcons.Application,
            Text = "ProjectSaver - Automated Backup",
            Visible = true
        };

        // Replaces the stock application icon set just above with a drawn one. It must run after
        // _trayIcon is assigned, because it writes to it.
        CreateTrayIcon();

        // Context menu
        var contextMenu = new WinForms.ContextMenuStrip();

        var statusItem = new WinForms.ToolStripMenuItem("📊 Status: Active") { Enabled = false };
        contextMenu.Items.Add(statusItem);

        contextMenu.Items.Add(new WinForms.ToolStripSeparator());

        var settingsItem = new WinForms.ToolStripMenuItem("⚙️ Open Settings");
        settingsItem.Click += (_, _) => {
            // A closed WPF window cannot be shown again and reports IsLoaded as false, so a new
            // one is built. Otherwise the existing window is restored from minimised and brought
            // to the front.
            if (_mainWindow == null || !_mainWindow.IsLoaded)
            {
                ShowMainWindow();
            }
            else
            {
                _mainWindow.Show();
                _mainWindow.WindowState = WindowState.Normal;
                _mainWindow.Activate();
            }
        };
        contextMenu.Items.Add(settingsItem);

        var backupFolderItem = new WinForms.ToolStripMenuItem("📁 Open Backup Folder");
        backupFolderItem.Click += (_, _) => {
            var config = _configService!.Load();
            if (Directory.Exists(config.BackupDestination))
            {
                var startInfo = new ProcessStartInfo("explorer.exe");
                // ArgumentList passes the path as a single argument, so spaces in the folder name
                // survive. A missing folder is silently ignored.
                startInfo.ArgumentList.Add(config.BackupDestination);
                Process.Start(startInfo);
            }
        };
        contextMenu.Items.Add(backupFolderItem);

        contextMenu.Items.Add(new WinForms.ToolStripSeparator());

        var pauseItem = new WinForms.ToolStripMenuItem("⏸️ Pause");
        pauseItem.Click += (_, _) => {
            // Branches on the watcher's real IsRunning state, not on the menu text, and then sets
            // both labels to match.
            if (_watcherService!.IsRunning)
            {
                _watcherService.Stop();
                pauseItem.Text = "▶️ Resume";
                statusItem.Text = "📊 Status: Paused";
                _logService!.LogInfo("Watching paused.");
            }
            else
            {
                _watcherService.Start();
                pauseItem.Text = "⏸️ Pause";
                statusItem.Text = "📊 Status: Active";
                _logService!.LogInfo("Watching resumed.");
            }
        };
        contextMenu.Items.Add(pauseItem);

        contextMenu.Items.Add(new WinForms.ToolStripSeparator());

        var exitItem = new WinForms.ToolStripMenuItem("❌ Exit");
        exitItem.Click += (_, _) => {
            _watcherService?.Stop();
            // Hiding the icon before disposal removes it from the tray at once. Shutdown then
            // raises OnExit, whose null-conditional calls stop and dispose again.
            _trayIcon.Visible = false;
            _trayIcon.Dispose();
            _logService?.LogInfo("ProjectSaver closed.");
            Shutdown();
        };
        contextMenu.Items.Add(exitItem);

        _trayIcon.ContextMenuStrip = contextMenu;

        // Double-click opens settings
        _trayIcon.DoubleClick += (_, _) => {
            if (_mainWindow == null || !_mainWindow.IsLoaded)
            {
                ShowMainWindow();
            }
            else
            {
                _mainWindow.Show();
                _mainWindow.WindowState = WindowState.Normal;
                _mainWindow.Activate();
            }
        };
    }

    private void CreateTrayIcon()
    {
        // Create a simple "PS" icon bitmap
        using var bitmap = new Bitmap(32, 32);
        using (var g = System.Drawing.Graphics.FromImage(bitmap))
        {
            g.Clear(System.Drawing.Color.Transparent);
            using var brush = new SolidBrush(System.Drawing.Color.FromArgb(108, 99, 255));
            // Leaves a 2-pixel margin inside the 32x32 bitmap.
            g.FillEllipse(brush, 2, 2, 28, 28);
            using var font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Bold);
            using var textBrush = new SolidBrush(System.Drawing.Color.White);
            var sf = g.MeasureString("PS", font);
            // Centres the measured text. For example, a 20x14 measurement draws at (6, 9).
            g.DrawString("PS", font, textBrush,
                (32 - sf.Width) / 2, (32 - sf.Height) / 2);
        }
        // The icon handle is taken here, before the using declaration disposes the bitmap at the
        // end of the method.
        _trayIcon!.Icon = System.Drawing.Icon.FromHandle(bitmap.GetHicon());
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Runs on every shutdown path, so stopping, disposing and logging happen here even when
        // the Exit item was not used.
        _watcherService?.Stop();
        _trayIcon?.Dispose();
        _logService?.LogInfo("ProjectSaver closed.");
        base.OnExit(e);
    }
}
