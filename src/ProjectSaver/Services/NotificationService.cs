/*
 * Shows Windows toast notifications, through the toolkit's ToastContentBuilder, for a finished
 * backup, a failed backup and the start of watching. Each method catches all exceptions, so a
 * missing notification platform does not interrupt the caller.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using ProjectSaver.Models;

namespace ProjectSaver.Services;

public class NotificationService
{
    public void NotifyBackupComplete(string fileName, long originalSize, long compressedSize, string destination)
    {
        try
        {
            // Savings is how much smaller the archive is, as a percentage. 1000 bytes compressed
            // to 250 gives (1 − 0.25) × 100 = 75, shown as 75%. A zero-byte original shows 0%
            // rather than dividing by zero, and an archive larger than its source gives a negative
            // value.
            var savings = originalSize > 0
                ? (1.0 - (double)compressedSize / originalSize) * 100
                : 0;

            new ToastContentBuilder()
                .AddText("✅ Backup Complete!")
                .AddText($"📄 {fileName}")
                .AddText($"📦 {FormatSize(originalSize)} → {FormatSize(compressedSize)} ({savings:F0}% compressed)")
                .AddAttributionText("ProjectSaver")
                .Show();
        }
        catch (Exception)
        {
            // Toast notifications may fail in some environments
        }
    }

    public void NotifyError(string fileName, string error)
    {
        try
        {
            new ToastContentBuilder()
                .AddText("❌ Backup Error!")
                .AddText($"📄 {fileName}")
                .AddText($"Error: {error}")
                .AddAttributionText("ProjectSaver")
                .Show();
        }
        catch (Exception)
        {
            // Notification failure
        }
    }

    public void NotifyServiceStarted(int folderCount)
    {
        try
        {
            new ToastContentBuilder()
                .AddText("🚀 ProjectSaver Active!")
                .AddText($"📁 {folderCount} folders watched")
                .AddText("Your files will be automatically backed up.")
                .AddAttributionText("ProjectSaver")
                .Show();
        }
        catch (Exception)
        {
            // Notification failure
        }
    }

    /// <summary>
    /// Delegates to BackupStats.FormatSize, so toasts and log lines format sizes the same way.
    /// </summary>
    public static string FormatSize(long bytes) => BackupStats.FormatSize(bytes);
}
