/*
 * Turns each non-blank line of the backup log file under local application data into a LogEntry
 * with time, status, message and icon. LoadLogs clears first, so calling it again refreshes
 * without duplicates, and a missing file leaves the list empty.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ProjectSaver.ViewModels
{
    public record LogEntry(string Time, string Status, string Message, string Icon);

    public class LogsViewModel : ObservableObject
    {
        public ObservableCollection<LogEntry> Logs { get; } = new();

        public LogsViewModel()
        {
            LoadLogs();
        }

        public void LoadLogs()
        {
            Logs.Clear();
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ProjectSaver");
            var logFile = Path.Combine(dir, "backup_log.txt");
            
            if (File.Exists(logFile))
            {
                var lines = File.ReadAllLines(logFile);
                foreach (var line in lines)
                {
                    if (string.IsNullOrWhiteSpace(line)) continue;
                    
                    string time = "";
                    string status = "INFO";
                    string msg = line;
                    string icon = "ℹ\uFE0F";

                    // A bracketed line over 21 characters yields its characters 1 to 19 as the
                    // time; character 20 is skipped without checking.
                    if (line.StartsWith("[") && line.Length > 21)
                    {
                        time = line.Substring(1, 19);
                        var rest = line.Substring(21).TrimStart();
                        
                        // The text between the first brackets becomes the status, so "[ERROR] disk
                        // full" gives ERROR and "disk full"; with no tag the message stays the
                        // whole line.
                        if (rest.StartsWith("[") && rest.Contains("]"))
                        {
                            var closeIdx = rest.IndexOf(']');
                            status = rest.Substring(1, closeIdx - 1);
                            msg = rest.Substring(closeIdx + 1).Trim();
                        }
                    }
                    
                    // Exact, case-sensitive matches alone change the icon; other statuses keep the
                    // info icon.
                    if (status == "SUCCESS") icon = "✅";
                    else if (status == "ERROR") icon = "❌";

                    Logs.Add(new LogEntry(time, status, msg, icon));
                }
            }
        }
    }
}
