/*
 * Runs the backup pipeline against the temporary setup from TestBase. It covers watcher events
 * turning into archives, the zip and tar.gz formats, same-name files archived at once, BackupStats
 * size formatting and counting, and how ConfigService loading treats an unreachable destination
 * compared with a corrupt file. Results are read from the returned or event-delivered
 * BackupRecord, the archive on disk, backup_log.txt and the stats that StatsService loads.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using ProjectSaver.Models;
using Xunit;

namespace ProjectSaver.Tests;

public class BackupTests : TestBase
{
    [Fact]
    public async Task WatcherBacksUpChangedFilesByTheRules()
    {
        // Captures the first record that BackupCompleted reports; TrySetResult lets any later
        // events pass without throwing.
        var completed = new TaskCompletionSource<BackupRecord>();
        BackupService.BackupCompleted += r => completed.TrySetResult(r);
        WatcherService.Start();
        // The second Start must not add a second set of watchers, or the single-backup check below
        // would fail.
        WatcherService.Start();

        var source = WriteFile("song.flp", "a melody that is long enough");
        // Setting the write time twice raises extra change events for what counts as one save.
        File.SetLastWriteTime(source, DateTime.Now);
        File.SetLastWriteTime(source, DateTime.Now);
        // The 15-second timeout makes the test fail instead of hanging when no backup completes.
        var record = await completed.Task.WaitAsync(TimeSpan.FromSeconds(15));

        Assert.True(record.Success, record.ErrorMessage);
        // Archives go into year and month subfolders under Destination, such as
        // Destination/2024/05.
        Assert.Equal(Path.Combine(Destination, DateTime.Now.ToString("yyyy"), DateTime.Now.ToString("MM")),
            Path.GetDirectoryName(record.DestinationPath));
        // The archive is named after the source stem, then eight digits, then six digits, with a
        // .zip extension.
        Assert.Matches(@"song_\d{8}_\d{6}\.zip$", record.DestinationPath);
        // The checksum is the lowercase hex SHA-256 of the archive file, not of the source.
        Assert.Equal(Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(record.DestinationPath))).ToLowerInvariant(),
            record.Checksum);
        using (var zip = ZipFile.OpenRead(record.DestinationPath))
        using (var reader = new StreamReader(zip.GetEntry("song.flp")!.Open()))
            Assert.Equal("a melody that is long enough", reader.ReadToEnd());
        Assert.Contains(File.ReadAllLines(Path.Combine(Root, "ProjectSaver", "backup_log.txt")),
            l => l.Contains("[SUCCESS]") && l.Contains("\"song.flp\""));

        // Each write here must be skipped: .txt is not a watched extension, "small" is 5 bytes
        // against the 10-byte minimum, and song.flp changes again within its 5-minute cooldown.
        WriteFile("notes.txt", "another extension entirely");
        WriteFile("tiny.wav", "small");
        File.AppendAllText(source, " and changed within the cooldown");
        await Task.Delay(1500);
        WatcherService.Stop();
        // A file written after Stop must not be backed up.
        WriteFile("after.wav", "written after the watcher stopped");
        await Task.Delay(1500);

        // One save raised several events: still one backup, and no failed one
        var single = Assert.Single(StatsService.Load().RecentBackups);
        Assert.True(single.Success);
        // The only stored record is the backup already awaited above.
        Assert.Equal(record.Checksum, single.Checksum);
    }

    [Fact]
    public async Task TarGzFormatGivesAGzipOfTheContent()
    {
        var config = ConfigService.Load();
        config.CompressionFormat = "targz";
        ConfigService.Save(config);

        var record = await BackupService.BackupFileAsync(WriteFile("take.wav", "raw audio samples here"));

        Assert.EndsWith(".tar.gz", record!.DestinationPath);
        // The decompressed bytes must equal the file text exactly, so the test expects a gzip of
        // the bare content with no tar header before it.
        using var gzip = new GZipStream(File.OpenRead(record.DestinationPath), CompressionMode.Decompress);
        Assert.Equal("raw audio samples here", new StreamReader(gzip).ReadToEnd());
    }

    [Fact]
    public async Task SameNamesBackedUpInTheSameSecondKeepTheirOwnArchives()
    {
        // Same file name in a different folder, so both archives would get the same stem.
        var other = Directory.CreateDirectory(Path.Combine(Watched, "other")).FullName;
        File.WriteAllText(Path.Combine(other, "take.wav"), "the second take of the song");

        // Both backups run concurrently, so their timestamps very likely fall in the same second;
        // the two paths must still differ.
        var records = await Task.WhenAll(
            BackupService.BackupFileAsync(WriteFile("take.wav", "the first take of the song")),
            BackupService.BackupFileAsync(Path.Combine(other, "take.wav")));

        Assert.All(records, r => Assert.True(r!.Success, r.ErrorMessage));
        Assert.NotEqual(records[0]!.DestinationPath, records[1]!.DestinationPath);
        Assert.Equal(2, Directory.GetFiles(Destination, "take_*.zip", SearchOption.AllDirectories).Length);
    }

    [Fact]
    public void FormatSizeUsesTheFittingUnit()
    {
        // The unit steps every 1024 bytes: 512 stays in bytes, 1536 / 1024 = 1.50 KB, 2L << 20 is
        // 2 MB and 3L << 30 is 3 GB, with two decimals above bytes.
        Assert.Equal("512 B", BackupStats.FormatSize(512));
        Assert.Equal("1.50 KB", BackupStats.FormatSize(1536));
        Assert.Equal("2.00 MB", BackupStats.FormatSize(2L << 20));
        Assert.Equal("3.00 GB", BackupStats.FormatSize(3L << 30));
    }

    [Fact]
    public void AddRecordCountsSuccessesAndKeepsNewestFirst()
    {
        var stats = new BackupStats();
        var first = new BackupRecord { SourcePath = "a.wav", OriginalSizeBytes = 1L << 30, Success = true, BackupTime = DateTime.Today };
        // Success is left false, so this record counts as a failed backup an hour after the first.
        var failed = new BackupRecord { SourcePath = "b.wav", OriginalSizeBytes = 1L << 30, BackupTime = DateTime.Today.AddHours(1) };

        stats.AddRecord(first);
        stats.AddRecord(failed);

        // Only the successful record counts toward the totals, so 1 GiB becomes 1.0 GB and the
        // last backup time is the earlier success, not the later failure.
        Assert.Equal(1, stats.TotalFilesBackedUp);
        Assert.Equal(1.0, stats.TotalGBBackedUp, 6);
        Assert.Equal(first.BackupTime, stats.LastBackupTime);
        // Failed records still appear in RecentBackups, newest first.
        Assert.Equal(["b.wav", "a.wav"], stats.RecentBackups.Select(r => r.FileName));
    }

    [Fact]
    public async Task ConfigFallsBackToTheDefaultsOnlyWhenCorrupt()
    {
        // A destination that can't be reached now keeps the settings, and its backups fail
        var config = ConfigService.Load();
        // The destination sits under a regular file, so it can never be created as a folder.
        config.BackupDestination = Path.Combine(WriteFile("drive.txt", "not a folder"), "backups");
        ConfigService.Save(config);
        // Loading still returns the saved settings, yet the backup into that destination comes
        // back with Success false.
        Assert.Equal(Watched, Assert.Single(ConfigService.Load().WatchedFolders).Path);
        Assert.False((await BackupService.BackupFileAsync(WriteFile("song.flp", "a melody that is long enough")))!.Success);

        // Unparsable JSON is the case that must reset to the defaults below.
        File.WriteAllText(Path.Combine(Root, "ProjectSaver", "config.json"), "{ not json");

        config = ConfigService.Load();

        Assert.True(config.IsFirstRun);
        Assert.Empty(config.WatchedFolders);
        Assert.Equal("zip", config.CompressionFormat);
    }
}
