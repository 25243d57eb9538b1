/*
 * Runs the host's Main in process on the test installer assembly, then checks its exit code and
 * what the installers left behind.
 */
using System.IO;
using Xunit;

namespace DevExpress.Package.Installer.Tests {
    public class InstallHostTests : InstallerTest {
        const string PackageKey = @"Software\Microsoft\VisualStudio\10.0\Packages\{8b0d07e8-bd3d-4c9a-b065-5378b0bb7c7d}";

        [Fact]
        public void HostInstallsThenUninstallsEveryInstaller() {
            MarkInstalled("10.0", "14.0");
            PutPackageFiles("DevExpress.Menu.Package.dll");

            // The VSVersions option limits installing to 10.0, although 14.0 is also marked
            // installed; uninstalling then removes the package key and the product key.
            Assert.Equal(0, InstallHost.Program.Main(new[] { "/VSVersions=VS100", InstallerLocation }));
            Assert.True(KeyExists(PackageKey));
            Assert.False(KeyExists(@"Software\Microsoft\VisualStudio\14.0"));
            Assert.True(File.Exists(Path.Combine(Folder, @"DevExpress\DXMenu\", "DevExpress.Menu.Package.dll")));

            Assert.Equal(0, InstallHost.Program.Main(new[] { "/u", InstallerLocation }));
            Assert.False(KeyExists(PackageKey));
            Assert.False(KeyExists(@"Software\DevExpress\DXMenu"));
        }

        [Fact]
        public void HostFailsWhenTheAssemblyCannotBeLoaded() {
            // A lone argument is the assembly path, so the options are empty and the failed load
            // returns 1.
            Assert.Equal(1, InstallHost.Program.Main(new[] { Path.Combine(Folder, "missing.dll") }));
        }
    }
}
