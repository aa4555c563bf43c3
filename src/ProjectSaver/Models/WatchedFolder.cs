/*
 * One folder path to monitor, with a flag that switches it on or off.
 */
namespace ProjectSaver.Models;

public class WatchedFolder
{
    public string Path { get; set; } = string.Empty;
    public bool IsActive { get; set; }
}
