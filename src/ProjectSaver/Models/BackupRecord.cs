/*
 * Describes the outcome of one backup attempt: source and destination paths, sizes, timing,
 * success, and an optional error message or checksum.
 */
using System.IO;

namespace ProjectSaver.Models;

public class BackupRecord
{
    public string SourcePath { get; set; } = string.Empty;
    public string DestinationPath { get; set; } = string.Empty;
    public long OriginalSizeBytes { get; set; }
    public long CompressedSizeBytes { get; set; }
    public DateTime BackupTime { get; set; }
    public TimeSpan Duration { get; set; }
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public string? Checksum { get; set; }

    /// <summary>
    /// Computed from SourcePath on each read, so it follows later changes to that path.
    /// </summary>
    public string FileName => Path.GetFileName(SourcePath);
}
