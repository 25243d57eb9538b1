/*
 * Base for xunit installer tests, which share the registry, the working directory and the folder
 * beside the installer assembly. For that reason parallel runs are turned off. Each instance
 * clears HKLM\Software and every ClassesRoot key, then moves into a fresh folder. Dispose moves
 * back and removes that folder and the package files. The helpers write registry state, such as
 * installed Visual Studio versions and other registered installers, and read back what an
 * installer left under HKLM.
 */
using System;
using System.Configuration.Install;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DevExpress.Package.Installer.Tests {
    /// <summary>
    /// Each test runs on an emptied registry in a temporary folder (MONO_REGISTRY_PATH, set before
    /// the first registry access) and in a temporary working directory, which is where the
    /// registry installers copy their files under Mono.
    /// </summary>
    public abstract class InstallerTest : IDisposable {
        /// <summary>
        /// The static initializer runs before any instance is built, so the environment variable is
        /// set before the first Registry access in the constructor.
        /// </summary>
        static readonly string RegistryFolder = UseTemporaryRegistry();
        protected static readonly string InstallerFolder = Path.GetDirectoryName(typeof(BasePackageInstaller).Assembly.Location);
        protected static readonly string InstallerLocation = typeof(BasePackageInstaller).Assembly.Location;
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "installer-test-" + Guid.NewGuid().ToString("N"));
        readonly string previousDirectory = Environment.CurrentDirectory;

        static string UseTemporaryRegistry() {
            string folder = Path.Combine(Path.GetTempPath(), "installer-test-registry-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", folder);
            return folder;
        }

        protected InstallerTest() {
            Assert.NotNull(RegistryFolder);
            // Passing false means a missing Software key raises no error on the first run.
            Registry.LocalMachine.DeleteSubKeyTree("Software", false);
            // This also removes the VisualStudio.DTE.* keys left by MarkInstalled, so a version
            // counts as installed only in the test that marks it.
            foreach(string name in Registry.ClassesRoot.GetSubKeyNames())
                Registry.ClassesRoot.DeleteSubKeyTree(name);
            Directory.CreateDirectory(Folder);
            Environment.CurrentDirectory = Folder;
        }

        public void Dispose() {
            Environment.CurrentDirectory = previousDirectory;
            // Files named DevExpress.* beside the installer, such as those from PutPackageFiles,
            // are deleted. Files whose full path starts with the DevExpress.Package.Installer
            // prefix are kept, so the installer's own assemblies survive.
            foreach(string file in Directory.GetFiles(InstallerFolder, "DevExpress.*"))
                if(!file.StartsWith(Path.Combine(InstallerFolder, "DevExpress.Package.Installer")))
                    File.Delete(file);
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Creates an installer as the host does: with no arguments, then a context from the
        /// command line's name=value parameters.
        /// </summary>
        protected static T Create<T>(params string[] parameters) where T : System.Configuration.Install.Installer, new() {
            T installer = new T();
            installer.Context = InstallHost.Program.CreateContext(parameters);
            return installer;
        }

        /// <summary>
        /// Puts package files (any bytes) beside the installer assembly.
        /// </summary>
        protected static void PutPackageFiles(params string[] names) {
            foreach(string name in names)
                File.WriteAllText(Path.Combine(InstallerFolder, name), "package file " + name);
        }

        /// <summary>
        /// Registers another live installer, one whose file exists, under the product key.
        /// </summary>
        protected void RegisterAnotherInstaller(string productKey) {
            string otherInstaller = Path.Combine(Folder, "other.dll");
            File.WriteAllText(otherInstaller, "installer");
            // The "Installer_" prefix makes RegisteredInstallers list this path next to the ones
            // the installer under test writes.
            WriteValue(productKey, "Installer_other", otherInstaller);
        }

        protected static void MarkInstalled(params string[] versions) {
            foreach(string version in versions)
                Registry.ClassesRoot.CreateSubKey("VisualStudio.DTE." + version).Close();
        }

        protected static object ReadValue(string key, string name) {
            // Returns null both when the key is absent and when the value is absent.
            using(RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(key))
                return registryKey == null ? null : registryKey.GetValue(name);
        }

        protected static void WriteValue(string key, string name, object value) {
            // CreateSubKey builds any missing keys along the path before the value is set.
            using(RegistryKey registryKey = Registry.LocalMachine.CreateSubKey(key))
                registryKey.SetValue(name, value);
        }

        protected static string[] RegisteredInstallers(string key) {
            using(RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(key)) {
                if(registryKey == null)
                    return new string[0];
                // With values Installer_a = "x.dll" and Other = "y", this returns just "x.dll".
                // Each selected value is cast to string.
                return Array.ConvertAll(Array.FindAll(registryKey.GetValueNames(), name => name.StartsWith("Installer_")), name => (string)registryKey.GetValue(name));
            }
        }

        protected static bool KeyExists(string key) {
            using(RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(key))
                return registryKey != null;
        }
    }
}
