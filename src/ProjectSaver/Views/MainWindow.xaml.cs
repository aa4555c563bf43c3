/*
 * Borderless main window. It builds its own view model from the injected services, handles
 * title-bar dragging and maximising, and animates minimise and restore. The minimise handler
 * shrinks and fades the root border first and only then minimises the window. OnStateChanged plays
 * the reverse animation whenever the window returns to Normal. Closing is turned into hiding, so
 * the window object stays alive.
 */
using System;
using ProjectSaver.Services;
using ProjectSaver.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ProjectSaver.Views;

public partial class MainWindow : Window
{
    public MainWindow(
        ConfigService configService,
        WatcherService watcherService,
        StatsService statsService,
        NotificationService notificationService,
        BackupService backupService)
    {
        InitializeComponent();

        // The view model is subscribed to backup events before it becomes the DataContext, so
        // bindings attach to an already wired instance.
        var vm = new MainViewModel(configService, watcherService, statsService, notificationService);
        vm.SubscribeToBackupEvents(backupService);
        DataContext = vm;
    }

    private void TitleBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // A double click toggles between maximised and normal, and any other press starts a window
        // drag.
        if (e.ClickCount == 2)
        {
            if (WindowState == WindowState.Maximized)
                WindowState = WindowState.Normal;
            else
                WindowState = WindowState.Maximized;
        }
        else
        {
            DragMove();
        }
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        // Hide keeps the window instance, so it can be shown again later.
        Hide();
    }

    private void MinimizeButton_Click(object sender, RoutedEventArgs e)
    {
        // Minimize with shrink + fade animation
        RootBorder.RenderTransformOrigin = new System.Windows.Point(0.5, 1.0); // scale from bottom (taskbar)

        var transform = new ScaleTransform(1.0, 1.0);
        RootBorder.RenderTransform = transform;

        // The same animation object drives both ScaleX and ScaleY, so the border shrinks evenly.
        // Its Completed event fires once the shrink ends.
        var scaleAnim = new DoubleAnimation(1.0, 0.7, TimeSpan.FromSeconds(0.15)) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn } };
        var opacityAnim = new DoubleAnimation(1.0, 0.0, TimeSpan.FromSeconds(0.15)) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn } };

        // Passing null to BeginAnimation removes the animation so the local values set next take
        // effect. Without this, the held end values (opacity 0, scale 0.7) would stay in place
        // after the window is restored.
        scaleAnim.Completed += (s, ev) =>
        {
            WindowState = WindowState.Minimized;
            RootBorder.BeginAnimation(OpacityProperty, null);
            transform.BeginAnimation(ScaleTransform.ScaleXProperty, null);
            transform.BeginAnimation(ScaleTransform.ScaleYProperty, null);
            RootBorder.Opacity = 1.0;
            RootBorder.RenderTransform = null;
        };

        RootBorder.BeginAnimation(OpacityProperty, opacityAnim);
        transform.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnim);
        transform.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnim);
    }

    protected override void OnStateChanged(EventArgs e)
    {
        base.OnStateChanged(e);
        // This also runs when leaving Maximized for Normal, not only after a minimise.
        if (WindowState == WindowState.Normal)
        {
            RootBorder.RenderTransformOrigin = new System.Windows.Point(0.5, 1.0); // scale from bottom

            var transform = new ScaleTransform(0.7, 0.7);
            RootBorder.RenderTransform = transform;
            // Opacity starts at 0 so the border does not flash at full size before the animation
            // begins.
            RootBorder.Opacity = 0;

            var scaleAnim = new DoubleAnimation(0.7, 1.0, TimeSpan.FromSeconds(0.2)) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } };
            var opacityAnim = new DoubleAnimation(0.0, 1.0, TimeSpan.FromSeconds(0.2)) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } };

            // The same cleanup as after minimising: it releases the held animation values so the
            // border ends at its plain, untransformed state.
            scaleAnim.Completed += (s, ev) =>
            {
                RootBorder.BeginAnimation(OpacityProperty, null);
                transform.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                transform.BeginAnimation(ScaleTransform.ScaleYProperty, null);
                RootBorder.Opacity = 1.0;
                RootBorder.RenderTransform = null;
            };

            RootBorder.BeginAnimation(OpacityProperty, opacityAnim);
            transform.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnim);
            transform.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnim);
        }
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        // Minimize to tray instead of closing
        e.Cancel = true;
        Hide();
    }
}
