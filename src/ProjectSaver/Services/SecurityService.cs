/*
 * Derives a machine identifier by querying WMI for the processor ID, baseboard serial and BIOS
 * serial, joining them with dashes and hashing the result with SHA-256. The first 20 hex
 * characters, upper-cased, are cached in the instance, so the WMI queries run only on the first
 * call.
 */
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace ProjectSaver.Services;

public class SecurityService
{
    private string? _cachedHwid;

    public string GetHardwareId()
    {
        if (!string.IsNullOrEmpty(_cachedHwid)) return _cachedHwid;

        try
        {
            var cpuId = GetWmiProperty("Win32_Processor", "ProcessorId");
            var mbSerial = GetWmiProperty("Win32_BaseBoard", "SerialNumber");
            var bios = GetWmiProperty("Win32_BIOS", "SerialNumber");

            // A property WMI cannot supply becomes UNKNOWN, so the identifier is still formed from
            // whatever values remain.
            var raw = $"{cpuId}-{mbSerial}-{bios}";
            _cachedHwid = HashString(raw).Substring(0, 20).ToUpperInvariant();
        }
        catch
        {
            // Any failure while hashing or trimming yields this fixed fallback, which is cached
            // like a real value.
            _cachedHwid = "UNKNOWN-HWID-0000000";
        }

        return _cachedHwid;
    }

    /// <summary>
    /// Returns the first non-blank value found across the returned objects, trimmed. Query or
    /// access failures give UNKNOWN instead of throwing.
    /// </summary>
    private string GetWmiProperty(string wmiClass, string wmiProperty)
    {
        try
        {
            using var searcher = new ManagementObjectSearcher($"SELECT {wmiProperty} FROM {wmiClass}");
            foreach (var item in searcher.Get())
            {
                var value = item[wmiProperty]?.ToString();
                if (!string.IsNullOrWhiteSpace(value))
                    return value.Trim();
            }
        }
        catch { }

        return "UNKNOWN";
    }

    /// <summary>
    /// Produces 64 lower-case hex characters; the caller keeps the first 20 and upper-cases them.
    /// </summary>
    private string HashString(string input)
    {
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(input));
        var sb = new StringBuilder();
        foreach (var b in bytes)
        {
            sb.Append(b.ToString("x2"));
        }
        return sb.ToString();
    }
}
