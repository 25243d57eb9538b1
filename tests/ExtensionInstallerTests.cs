/*
 * Checks the installers that put the package into editions listed by the setup configuration.
 * Edition records go into the registry and package files are put in place before an installer
 * runs. The tests then look at the copied files and at the manifests written into each edition's
 * extension folder. They also check the product key's version and registered installers, and what
 * uninstall and rollback take away.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Xunit;

namespace DevExpress.Package.Installer.Tests {
    public class ExtensionInstallerTests : InstallerTest {
        /// <summary>
        /// Key where the installers record the version and the registered installers; uninstall and
        /// rollback delete it.
        /// </summary>
        const string ProductKey = @"Software\DevExpress\RalnoLin";
        /// <summary>
        /// Two package file sets; a test that lets the Version parameter choose between them puts
        /// both in place.
        /// </summary>
        static readonly string[] DefaultPackageFiles = { "DevExpress.Menu.Package.dll", "DevExpress.Notifications.dll", "DevExpress.Notifications.Client.dll", "DevExpress.Notifications.Client2015.dll", "DevExpress.Notifications.Client2017.dll", "DevExpress.About.exe" };
        static readonly string[] AsyncPackageFiles = { "DevExpress.Menu.Async.Package.dll", "DevExpress.Notifications.dll", "DevExpress.Notifications.Client2019.dll", "DevExpress.About.exe" };

        /// <summary>
        /// Records an edition as the setup configuration stand-in reads it; its folder holds the
        /// extension cache marker, unless the folder is not made.
        /// </summary>
        string AddEdition(string id, string version, bool makeFolder = true) {
            string path = Path.Combine(Folder, id);
            if(makeFolder) {
                // Without the folder the edition exists only in the registry, and
                // GetLocalConfigurations reports it as not installed.
                Directory.CreateDirectory(ExtensionsFolder(path));
                // The marker starts non-empty so a test can see install or uninstall empty it.
                File.WriteAllText(Marker(path), "changed");
            }
            // The same key EnumAllInstances reads: one subkey per edition, named by its id.
            string key = @"Software\Microsoft\VisualStudio\Setup\Instances\" + id;
            WriteValue(key, "InstallationName", "VisualStudio/" + version);
            WriteValue(key, "InstallationPath", path);
            WriteValue(key, "InstallationVersion", version);
            WriteValue(key, "DisplayName", "Visual Studio " + id);
            WriteValue(key, "Description", id);
            return path;
        }
        static string ExtensionsFolder(string edition) { return Path.Combine(edition, @"Common7\IDE\Extensions"); }
        static string Marker(string edition) { return Path.Combine(ExtensionsFolder(edition), "extensions.configurationchanged"); }
        /// <summary>
        /// The package lands two levels below the edition's Extensions folder.
        /// </summary>
        static string PackageFolder(string edition) { return Path.Combine(ExtensionsFolder(edition), @"DevExpress\Menu"); }
        static string ReadPackageFile(string edition, string name) { return File.ReadAllText(Path.Combine(PackageFolder(edition), name)); }

        [Fact]
        public void InstallPutsThePackageAndItsManifestsIntoTheEdition() {
            string edition = AddEdition("vs2017", "15.9.28307.1");
            PutPackageFiles(DefaultPackageFiles);
            // Each install gets an empty state dictionary, as the host's install step does.
            Create<VS15RegistryKeyInstaller>().Install(new Hashtable());

            foreach(string file in DefaultPackageFiles)
                Assert.True(File.Exists(Path.Combine(PackageFolder(edition), file)), file);
            string hash;
            // BitConverter gives upper-case hex pairs joined by dashes; dropping the dashes yields
            // the form the manifest lists for the file.
            using(SHA256 sha256 = SHA256.Create())
                hash = BitConverter.ToString(sha256.ComputeHash(File.ReadAllBytes(Path.Combine(InstallerFolder, "DevExpress.About.exe")))).Replace("-", "");
            string manifest = ReadPackageFile(edition, "manifest.json");
            Assert.Contains("\"id\": \"{8b0d07e8-bd3d-4c9a-b065-5378b0bb7c7d}\"", manifest);
            Assert.Contains("\"version\": \"2.0.0\"", manifest);
            Assert.Contains("{\"fileName\":\"DevExpress.About.exe\",\"sha256\":\"" + hash + "\"}", manifest);
            string vsixManifest = ReadPackageFile(edition, "extension.vsixmanifest");
            Assert.Contains("Id=\"{8b0d07e8-bd3d-4c9a-b065-5378b0bb7c7d}\" Version=\"2.0.0\" Language=\"en-US\" Publisher=\"Example Tools Inc.\"", vsixManifest);
            string pkgdef = ReadPackageFile(edition, "DevExpress.MenuPackage.Package.pkgdef");
            Assert.Contains("\"Class\"=\"DevExpress.Menu.Package.VSPackage\"", pkgdef);
            Assert.Contains("\"CodeBase\"=\"$PackageFolder$\\DevExpress.Menu.Package.dll\"", pkgdef);
            foreach(string text in new[] { manifest, vsixManifest, pkgdef })
                Assert.DoesNotContain("(%#", text);
            // Install empties the extension cache marker.
            Assert.Equal(string.Empty, File.ReadAllText(Marker(edition)));
            // The registry keeps a four-part version while the manifests carry three parts.
            Assert.Equal("2.0.0.0", ReadValue(ProductKey, "Version"));
            Assert.Equal(new[] { InstallerLocation }, RegisteredInstallers(ProductKey));
        }

        [Fact]
        public void VersionParameterChoosesThePackage() {
            string vs2019 = AddEdition("vs2019", "16.11.0.0");
            string vs2022 = AddEdition("vs2022", "17.8.0.0");
            PutPackageFiles(DefaultPackageFiles.Concat(AsyncPackageFiles).ToArray());

            // Without a Version parameter the 16.x edition gets the plain package; with
            // Version=18.1 a second install rewrites its pkgdef to point at the async one.
            Create<VS16RegistryKeyInstaller>().Install(new Hashtable());
            Assert.Contains("$PackageFolder$\\DevExpress.Menu.Package.dll", ReadPackageFile(vs2019, "DevExpress.MenuPackage.Package.pkgdef"));
            Create<VS16RegistryKeyInstaller>("Version=18.1").Install(new Hashtable());
            Assert.Contains("$PackageFolder$\\DevExpress.Menu.Async.Package.dll", ReadPackageFile(vs2019, "DevExpress.MenuPackage.Package.pkgdef"));

            // For the 17.x edition Version=21.1 still leaves out the architecture, and
            // Version=21.2 adds ProductArchitecture amd64 to the vsixmanifest.
            Create<VS17RegistryKeyInstaller>("Version=21.1").Install(new Hashtable());
            Assert.Contains("$PackageFolder$\\DevExpress.Menu.Async.Package.dll", ReadPackageFile(vs2022, "DevExpress.MenuPackage.Package.pkgdef"));
            Assert.DoesNotContain("amd64", ReadPackageFile(vs2022, "extension.vsixmanifest"));
            Create<VS17RegistryKeyInstaller>("Version=21.2").Install(new Hashtable());
            Assert.Contains("<ProductArchitecture>amd64</ProductArchitecture>", ReadPackageFile(vs2022, "extension.vsixmanifest"));
        }

        [Fact]
        public void EachEditionsManifestListsItsOwnFiles() {
            string vs2017 = AddEdition("vs2017", "15.9.28307.1");
            string vs2019 = AddEdition("vs2019", "16.11.0.0");
            PutPackageFiles(DefaultPackageFiles.Concat(AsyncPackageFiles).ToArray());
            // Both runs pass the same Version, yet the 15.x edition keeps the plain package and
            // the 16.x edition gets the async one, so the same Version gives each edition its own
            // package.
            Create<VS15RegistryKeyInstaller>("Version=18.1").Install(new Hashtable());
            Create<VS16RegistryKeyInstaller>("Version=18.1").Install(new Hashtable());

            Assert.Contains("\"DevExpress.Menu.Package.dll\"", ReadPackageFile(vs2017, "manifest.json"));
            Assert.DoesNotContain("DevExpress.Menu.Async.Package.dll", ReadPackageFile(vs2017, "manifest.json"));
            Assert.Contains("\"DevExpress.Menu.Async.Package.dll\"", ReadPackageFile(vs2019, "manifest.json"));
            Assert.DoesNotContain("\"DevExpress.Menu.Package.dll\"", ReadPackageFile(vs2019, "manifest.json"));
        }

        [Fact]
        public void UninstallRemovesThePackageFromEachEdition() {
            string edition = AddEdition("vs2017", "15.9.28307.1");
            PutPackageFiles(DefaultPackageFiles);
            Create<VS15RegistryKeyInstaller>().Install(new Hashtable());
            // The marker is refilled so the uninstall's emptying shows. The stale entry points at
            // a file never made, and the product key is still deleted.
            File.WriteAllText(Marker(edition), "changed");
            WriteValue(ProductKey, "Installer_stale", Path.Combine(Folder, "removed.dll"));

            Create<VS15RegistryKeyInstaller>().Uninstall(null);
            Assert.False(Directory.Exists(PackageFolder(edition)));
            Assert.Equal(string.Empty, File.ReadAllText(Marker(edition)));
            Assert.False(KeyExists(ProductKey));
        }

        [Fact]
        public void UninstallLeavesAllWhileAnotherInstallerIsRegistered() {
            string edition = AddEdition("vs2017", "15.9.28307.1");
            PutPackageFiles(DefaultPackageFiles);
            Create<VS15RegistryKeyInstaller>().Install(new Hashtable());
            // With another installer registered, uninstall leaves the files and the product key's
            // version.
            RegisterAnotherInstaller(ProductKey);

            Create<VS15RegistryKeyInstaller>().Uninstall(null);
            Assert.True(File.Exists(Path.Combine(PackageFolder(edition), "manifest.json")));
            Assert.Equal("2.0.0.0", ReadValue(ProductKey, "Version"));
        }

        [Fact]
        public void LocalConfigurationsCountAnEditionInstalledOnlyWhenItsFolderExists() {
            string present = AddEdition("present", "16.11.0.0");
            AddEdition("missing", "17.8.0.0", false);

            VSInstanceConfiguration[] configurations = VSInstanceConfiguration.GetLocalConfigurations();
            Assert.Equal(2, configurations.Length);
            // Only the edition named present has its folder, so it is the one Array.Find returns.
            VSInstanceConfiguration installed = Array.Find(configurations, c => c.IsInstalled);
            Assert.Equal(present, installed.InstallDir);
            // Version 16.11 maps to parameter name VS160.
            Assert.Equal("VS160", installed.ParameterName);
            Assert.Single(configurations, c => !c.IsInstalled && c.Version == new Version(17, 8, 0, 0));

            // The filter keeps the array's length: the 17.8 edition it rejects leaves a null slot.
            VSInstanceConfiguration[] accepted = VSInstanceConfiguration.GetLocalConfigurations(v => v.Major == 16);
            Assert.Equal(2, accepted.Length);
            Assert.Single(accepted, c => c == null);
        }

        [Fact]
        public void RollbackRemovesThePackageFromEachEdition() {
            string edition = AddEdition("vs2017", "15.9.28307.1");
            PutPackageFiles(DefaultPackageFiles);
            // Another installer is registered before install, yet rollback still deletes the
            // folder and the product key, unlike uninstall in the test above.
            RegisterAnotherInstaller(ProductKey);
            VS15RegistryKeyInstaller installer = Create<VS15RegistryKeyInstaller>();
            Hashtable state = new Hashtable();
            installer.Install(state);
            Assert.True(Directory.Exists(PackageFolder(edition)));

            installer.Rollback(state);
            Assert.False(Directory.Exists(PackageFolder(edition)));
            Assert.False(KeyExists(ProductKey));
        }
    }
}
