/*
 * Runs the WindowsRegistry helpers against the real registry: each test writes a value under a
 * fixed key, reads it back, deletes the key, and then expects reads to return an empty string.
 */
using System;
using Talvitra.Registry;
using Xunit;

namespace Talvitra.Tests
{
    public class WindowsRegistryTests
    {
        private const string Key = @"SOFTWARE\TalvitraTests";

        [Fact]
        public void CurrentUserWriteGetDelete()
        {
            WindowsRegistry.HKCU_WriteValue(Key, "Name", "one");
            Assert.Equal("one", WindowsRegistry.HKCU_GetValue(Key, "Name"));
            WindowsRegistry.HKCU_DeleteSubKey(Key);
            // A value under a deleted key reads as an empty string, not null.
            Assert.Equal("", WindowsRegistry.HKCU_GetValue(Key, "Name"));
            // Deleting a key that is already gone must throw.
            Assert.Throws<WindowsRegistryException>(() => WindowsRegistry.HKCU_DeleteSubKey(Key));
        }

        [Fact]
        public void LocalMachineWriteGetDeleteWithWow6432Node()
        {
            WindowsRegistry.HKLM_WriteValue(Key, "Name", "two");
            Assert.Equal("two", WindowsRegistry.HKLM_GetValue(Key, "Name"));
            // The test also expects to read the same value through the Wow6432Node path.
            Assert.Equal("two", WindowsRegistry.HKLM_GetValue(@"SOFTWARE\Wow6432Node\TalvitraTests", "Name"));
            Assert.Equal("", WindowsRegistry.HKLM_GetValue(Key, "Missing"));

            WindowsRegistry.HKLM_DeleteSubKey(Key);
            Assert.Equal("", WindowsRegistry.HKLM_GetValue(Key, "Name"));
            var wowKeys = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node").GetSubKeyNames();
            // Reads the registry directly, ignoring case, to confirm that the delete also removed
            // the Wow6432Node entry.
            Assert.DoesNotContain(wowKeys, name => string.Equals(name, "TalvitraTests", StringComparison.OrdinalIgnoreCase));
        }
    }
}
