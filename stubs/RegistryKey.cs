// Stand-in for the Windows registry, compiled in off Windows only. The registry is a folder tree:
// $REGISTRY_ROOT (default ./registry), a folder per hive (LocalMachine, CurrentUser), a folder
// per key along its path, and each value a text file named after it, holding its data.
using System;
using System.IO;
using System.Linq;

namespace Microsoft.Win32
{
    public sealed class RegistryKey : IDisposable
    {
        private readonly string KeyPath;

        private RegistryKey(string keyPath)
        {
            KeyPath = keyPath;
        }

        public static RegistryKey OpenRemoteBaseKey(RegistryHive hKey, string machineName)
        {
            string root = Environment.GetEnvironmentVariable("REGISTRY_ROOT") ?? "registry";
            return new RegistryKey(Path.Combine(root, hKey.ToString()));
        }

        public RegistryKey OpenSubKey(string name)
        {
            string keyPath = Path.Combine(KeyPath, name.Replace('\\', Path.DirectorySeparatorChar));
            return Directory.Exists(keyPath) ? new RegistryKey(keyPath) : null;
        }

        public string[] GetSubKeyNames()
        {
            return Directory.GetDirectories(KeyPath).Select(Path.GetFileName).ToArray();
        }

        public object GetValue(string name)
        {
            string valuePath = Path.Combine(KeyPath, name);
            return File.Exists(valuePath) ? File.ReadAllText(valuePath) : null;
        }

        // A folder holds no handle, so there is nothing to release.
        public void Dispose()
        {
        }
    }
}
