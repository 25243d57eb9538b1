/*
 * Checks the registry-key installers for the older editions: what Install writes under each
 * edition's key and under the product key, and how parameters pick the editions. It covers the
 * version check that blocks a downgrade, and what uninstall and rollback remove, including when
 * another installer still needs the files. It also checks property expansion and how
 * configurations find an edition and its folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Xunit;

namespace DevExpress.Package.Installer.Tests {
    public class RegistryInstallerTests : InstallerTest {
        /// <summary>
        /// Used as the key name under Packages and as the value name under Menus and
        /// AutoLoadPackages.
        /// </summary>
        const string PackageGuid = "{8b0d07e8-bd3d-4c9a-b065-5378b0bb7c7d}";
        const string ProductKey = @"Software\DevExpress\DXMenu";
        /// <summary>
        /// Relative, with a trailing separator: combined with Folder for file checks, and stored as
        /// is in the CodeBase value.
        /// </summary>
        const string CopiedFolder = @"DevExpress\DXMenu\";

        static string PackageKey(string ideVersion) {
            return @"Software\Microsoft\VisualStudio\" + ideVersion + @"\Packages\" + PackageGuid;
        }
        static string MenusKey(string ideVersion) {
            return @"Software\Microsoft\VisualStudio\" + ideVersion + @"\Menus";
        }
        static string[] PackageFiles {
            // Built with new rather than Create, so no context parameters take part.
            get { return new VS10RegistryKeyInstaller().GetInstalledAssemblyFileNames(); }
        }

        [Fact]
        public void PropertiesExpandTheirReferencesToOtherProperties() {
            VS10RegistryKeyInstaller installer = Create<VS10RegistryKeyInstaller>();
            Assert.Equal("10.0Exp", installer.Properties["IdeExpVersion"].Value);
            Assert.Equal("DevExpress.Menu.Package, Version=1.0.0.0, Culture=neutral, PublicKeyToken=35c9f04b7764aa3d, processorArchitecture=MSIL", installer.Properties["AssemblyName"].Value);
            // Process keeps [Unknown] as written because no such property is held, and replaces
            // [IdeVersion] with 10.0.
            Assert.Equal("[Unknown]\\10.0", installer.Properties.Process("[Unknown]\\[IdeVersion]"));
        }

        [Fact]
        public void InstallRegistersThePackageForEachInstalledEdition() {
            MarkInstalled("10.0");
            PutPackageFiles(PackageFiles);
            // Only 10.0 is marked, so the 12.0 installer writes nothing under its edition.
            Create<VS10RegistryKeyInstaller>().Install(new Hashtable());
            Create<VS12RegistryKeyInstaller>().Install(new Hashtable());

            foreach(string file in PackageFiles)
                Assert.True(File.Exists(Path.Combine(Folder, CopiedFolder, file)), file);
            Assert.Equal("DevExpress Menu", ReadValue(PackageKey("10.0"), ""));
            Assert.Equal("DevExpress.Menu.Package.VSPackage", ReadValue(PackageKey("10.0"), "Class"));
            Assert.Equal(Path.Combine(CopiedFolder, "DevExpress.Menu.Package.dll"), ReadValue(PackageKey("10.0"), "CodeBase"));
            // The autoload value is the integer 0, while the menu value is a string.
            Assert.Equal(0, ReadValue(@"Software\Microsoft\VisualStudio\10.0\AutoLoadPackages\{ADFC4E64-0397-11D1-9F4E-00A0C911004F}", PackageGuid));
            Assert.Equal(", 1000, 1", ReadValue(MenusKey("10.0"), PackageGuid));
            Assert.False(KeyExists(@"Software\Microsoft\VisualStudio\12.0"));
            Assert.Equal("0.0.0.0", ReadValue(ProductKey, "Version"));
            Assert.Equal(new[] { InstallerLocation }, RegisteredInstallers(ProductKey));
        }

        [Fact]
        public void ParametersChooseTheEditionsToInstall() {
            MarkInstalled("10.0", "11.0", "12.0", "14.0");
            // The list names VS100 and VS140, so 12.0 is skipped though marked installed.
            Create<VS10RegistryKeyInstaller>("VSVersions=VS100,VS140").Install(new Hashtable());
            Create<VS12RegistryKeyInstaller>("VSVersions=VS100,VS140").Install(new Hashtable());
            Create<VS14RegistryKeyInstaller>("VSVersions=VS100,VS140").Install(new Hashtable());
            Assert.True(KeyExists(PackageKey("10.0")));
            Assert.False(KeyExists(PackageKey("12.0")));
            Assert.True(KeyExists(PackageKey("14.0")));

            // VS2012=0 turns the 11.0 edition off and VS2012=1 turns it on.
            Create<VS11RegistryKeyInstaller>("VS2012=0").Install(new Hashtable());
            Assert.False(KeyExists(PackageKey("11.0")));
            Create<VS11RegistryKeyInstaller>("VS2012=1").Install(new Hashtable());
            Assert.True(KeyExists(PackageKey("11.0")));
        }

        [Fact]
        public void InstallRefusesADowngrade() {
            MarkInstalled("10.0");
            PutPackageFiles(PackageFiles);
            WriteValue(ProductKey, "Version", "1.0.0.0");
            Create<VS10RegistryKeyInstaller>().Install(new Hashtable());
            Assert.False(KeyExists(PackageKey("10.0")));
            Assert.False(Directory.Exists(Path.Combine(Folder, CopiedFolder)));
            Assert.Equal("1.0.0.0", ReadValue(ProductKey, "Version"));
            Assert.Empty(RegisteredInstallers(ProductKey));
        }

        [Fact]
        public void UninstallRemovesTheRegistrationAndTheSharedFiles() {
            MarkInstalled("10.0");
            PutPackageFiles(PackageFiles);
            Create<VS10RegistryKeyInstaller>().Install(new Hashtable());
            // Another package's menu value, a stale installer entry and a sibling folder are set
            // up before uninstall; the first stays and the other two go.
            WriteValue(MenusKey("10.0"), "OtherPackage", "kept");
            WriteValue(ProductKey, "Installer_stale", Path.Combine(Folder, "removed.dll"));
            Directory.CreateDirectory(Path.Combine(Folder, @"DevExpress\DXAssistant"));

            Create<VS10RegistryKeyInstaller>().Uninstall(null);
            Assert.False(KeyExists(PackageKey("10.0")));
            Assert.False(KeyExists(@"Software\Microsoft\VisualStudio\10.0\AutoLoadPackages\{ADFC4E64-0397-11D1-9F4E-00A0C911004F}"));
            Assert.Null(ReadValue(MenusKey("10.0"), PackageGuid));
            Assert.Equal("kept", ReadValue(MenusKey("10.0"), "OtherPackage"));
            Assert.False(Directory.Exists(Path.Combine(Folder, CopiedFolder)));
            Assert.False(KeyExists(ProductKey));
            Assert.False(Directory.Exists(Path.Combine(Folder, @"DevExpress\DXAssistant")));
        }

        [Fact]
        public void UninstallLeavesAllWhileAnotherInstallerIsRegistered() {
            MarkInstalled("10.0");
            PutPackageFiles(PackageFiles);
            Create<VS10RegistryKeyInstaller>().Install(new Hashtable());
            // With another installer registered, uninstall keeps the keys and files, and this
            // installer stays in the list.
            RegisterAnotherInstaller(ProductKey);

            Create<VS10RegistryKeyInstaller>().Uninstall(null);
            Assert.True(KeyExists(PackageKey("10.0")));
            Assert.True(File.Exists(Path.Combine(Folder, CopiedFolder, "DevExpress.Menu.Package.dll")));
            Assert.Contains(InstallerLocation, RegisteredInstallers(ProductKey));
        }

        [Fact]
        public void InstallersOfVersions10_1And10_2KeepTheSharedFiles() {
            string oldInstaller = Path.Combine(Folder, "setup10.1", @"IDETools\System", "Assistant", "DevExpress.Assistant.Installer.dll");
            string newerInstaller = Path.Combine(Folder, "setup11.1", @"IDETools\System", "DevExpress.Assistant.Installer.dll");
            // Both setups get an installer file, the 10.1 one under an Assistant subfolder.
            foreach(string installer in new[] { oldInstaller, newerInstaller }) {
                Directory.CreateDirectory(Path.GetDirectoryName(installer));
                File.WriteAllText(installer, "installer");
            }
            WriteValue(@"Software\DevExpress\IDETools\Assistant 10.1", "SetupFilePath", Path.Combine(Folder, "setup10.1", "Setup.exe"));
            WriteValue(@"Software\DevExpress\IDETools\Assistant 11.1", "SetupFilePath", Path.Combine(Folder, "setup11.1", "Setup.exe"));
            MarkInstalled("10.0");
            PutPackageFiles(PackageFiles);

            Create<VS10RegistryKeyInstaller>().Install(new Hashtable());
            // Install writes RefCount 99999 and registers the 10.1 setup's installer besides its
            // own, but not the 11.1 one.
            Assert.Equal("99999", ReadValue(ProductKey, "RefCount"));
            Assert.Equal(new[] { oldInstaller, InstallerLocation }.OrderBy(path => path), RegisteredInstallers(ProductKey).OrderBy(path => path));

            // With the 10.1 installer registered, uninstall keeps the files and the package key.
            Create<VS10RegistryKeyInstaller>().Uninstall(null);
            Assert.True(File.Exists(Path.Combine(Folder, CopiedFolder, "DevExpress.Menu.Package.dll")));
            Assert.True(KeyExists(PackageKey("10.0")));
        }

        [Fact]
        public void VS8CleansUpItsOldRegistrationUnlessTheSetupIsNewerThan11_1() {
            // The old 8.0 registration is written by hand before any install.
            MarkInstalled("8.0");
            WriteValue(PackageKey("8.0"), "Class", "DevExpress.Menu.Package.VSPackage");
            WriteValue(MenusKey("8.0"), PackageGuid, ", 1000, 1");

            // With version 11.2 the old 8.0 keys survive install and uninstall; with 11.1, or with
            // no version, install deletes them.
            Create<VS8RegistryKeyInstaller>("version=11.2").Install(new Hashtable());
            Create<VS8RegistryKeyInstaller>().Uninstall(null);
            Assert.True(KeyExists(PackageKey("8.0")));
            Assert.True(KeyExists(MenusKey("8.0")));

            Create<VS8RegistryKeyInstaller>("version=11.1").Install(new Hashtable());
            Assert.False(KeyExists(PackageKey("8.0")));
            Assert.False(KeyExists(MenusKey("8.0")));

            WriteValue(MenusKey("8.0"), PackageGuid, ", 1000, 1");
            Create<VS8RegistryKeyInstaller>().Install(new Hashtable());
            Assert.False(KeyExists(MenusKey("8.0")));
        }

        [Fact]
        public void CommonConfigurationTakesTheFirstInstalledEdition() {
            // With no edition marked, the common configuration has empty strings and version 0.0.
            VSConfigurationCommon none = new VSConfigurationCommon();
            Assert.Equal(string.Empty, none.VersionString);
            Assert.Equal(string.Empty, none.DTEProgID);
            Assert.Equal(new Version(0, 0), none.Version);

            MarkInstalled("9.0", "12.0");
            // With 9.0 and 12.0 marked it takes 9.0, not 12.0, with parameter name VSORCAS and its
            // DTE ProgID.
            VSConfigurationCommon common = new VSConfigurationCommon();
            Assert.Equal("9.0", common.VersionString);
            Assert.Equal("VSORCAS", common.ParameterName);
            Assert.Equal("VisualStudio.DTE.9.0", common.DTEProgID);
            Assert.Equal(new Version(9, 0, 0, 0), common.Version);
        }

        [Fact]
        public void InstallDirWithoutItsRegistryValueFallsBackToTheEnvironmentVariable() {
            // Only ShellFolder is written; VS100COMNTOOLS points at Folder\Common7\Tools, and
            // InstallDir comes out as Folder with a trailing separator.
            WriteValue(@"Software\Microsoft\VisualStudio\10.0", "ShellFolder", Folder);
            Environment.SetEnvironmentVariable("VS100COMNTOOLS", Path.Combine(Folder, "Common7", "Tools"));
            try {
                Assert.Equal(Folder + Path.DirectorySeparatorChar, new VSConfiguration100().InstallDir);
            } finally {
                Environment.SetEnvironmentVariable("VS100COMNTOOLS", null);
            }
        }

        [Fact]
        public void RollbackTakesOutWhatInstallWrote() {
            MarkInstalled("10.0");
            PutPackageFiles(PackageFiles);
            VS10RegistryKeyInstaller installer = Create<VS10RegistryKeyInstaller>();
            Hashtable state = new Hashtable();
            installer.Install(state);
            Assert.True(KeyExists(PackageKey("10.0")));

            // Rollback with the state Install filled removes the package key, the copied folder
            // and the product key.
            installer.Rollback(state);
            Assert.False(KeyExists(PackageKey("10.0")));
            Assert.False(Directory.Exists(Path.Combine(Folder, CopiedFolder)));
            Assert.False(KeyExists(ProductKey));
        }
    }
}
