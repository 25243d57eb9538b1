/*
 * Describes the x64 variant of the async menu package, which has the same assemblies and target
 * file names as the other async descriptor.
 */
using System.Collections.Generic;

namespace DevExpress.Package.Installer {
    public sealed class AsyncPackageX64Descriptor: PackageDescriptorBase {
        public AsyncPackageX64Descriptor(string @namespace): base("DevExpress.Menu.Async.Package.dll", @namespace) { }

        protected override string[] CreatePackageAssemblies() {
            return new string[] { PackageName, "DevExpress.Notifications.dll", "DevExpress.Notifications.Client2019.dll", "DevExpress.About.exe" };
        }

        protected override Dictionary<string, string> CreateResourcesDictionary() {
            return new Dictionary<string, string> {
                { Namespace + ".ExtensionManagerAsync.MenuPackage.pkgdef", "DevExpress.MenuPackage.Package.pkgdef" },
                { Namespace + ".ExtensionManagerAsyncX64.MenuPackage.vsixmanifest", "extension.vsixmanifest" },
                { Namespace + ".ExtensionManagerAsync.MenuPackage.json", "manifest.json" }
            };
        }
    }
}
