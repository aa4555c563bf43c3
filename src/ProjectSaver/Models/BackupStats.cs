/*
 * Keeps running backup totals and a newest-first list of records, and FormatSize turns a byte
 * count into readable text.
 */
namespace ProjectSaver.Models;

public class BackupStats
{
    public int TotalFilesBackedUp { get; set; }
    public double TotalGBBackedUp { get; set; }
    public DateTime? LastBackupTime { get; set; }
    public List<BackupRecord> RecentBackups { get; set; } = new();

    /// <summary>
    /// Every record is listed, but only successful ones count toward the totals; for example, a 2
    /// GiB success adds one file and 2.0 GB.
    /// </summary>
    public void AddRecord(BackupRecord record)
    {
        RecentBackups.Insert(0, record);
        if (!record.Success) return;

        TotalFilesBackedUp++;
        TotalGBBackedUp += record.OriginalSizeBytes / (1024.0 * 1024 * 1024);
        LastBackupTime = record.BackupTime;
    }

    /// <summary>
    /// Picks the largest binary unit the value reaches, so 1536 bytes gives "1.50 KB" and 1023
    /// gives "1023 B".
    /// </summary>
    public static string FormatSize(long bytes) => bytes switch
    {
        >= 1L << 30 => $"{bytes / (double)(1L << 30):F2} GB",
        >= 1L << 20 => $"{bytes / (double)(1L << 20):F2} MB",
        >= 1L << 10 => $"{bytes / (double)(1L << 10):F2} KB",
        _ => $"{bytes} B"
    };
}
