// Stand-in for the maker's shared library: a stable identity of this machine.
using System.Security.Cryptography;
using System.Text;

namespace FenleNex.Win.SharedDependencies.Utilities.Hardware;

public static class SystemInformation
{
    public static HardwareInformation GetHardWareInformation()
    {
        var identity = $"{Environment.MachineName}|{Environment.ProcessorCount}|{Environment.OSVersion.Platform}";
        return new HardwareInformation(new Guid(MD5.HashData(Encoding.UTF8.GetBytes(identity))));
    }
}

public record HardwareInformation(Guid Guid);
