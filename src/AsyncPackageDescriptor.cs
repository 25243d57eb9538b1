/*
 * Describes the async menu package for installation: the package DLL name and namespace go to the
 * shared base, and the two overrides supply the assemblies to deploy and the embedded resources to
 * map.
 */
using System.Collections.Generic;

namespace DevExpress.Package.Installer {
    public sealed class AsyncPackageDescriptor: PackageDescriptorBase {
        public AsyncPackageDescriptor(string @namespace): base("DevExpress.Menu.Async.Package.dll", @namespace) { }

        protected override string[] CreatePackageAssemblies() {
            return new string[] { PackageName, "DevExpress.Notifications.dll", "DevExpress.Notifications.Client2019.dll", "DevExpress.About.exe" };
        }

        protected override Dictionary<string, string> CreateResourcesDictionary() {
            // Keys are embedded resource names built from the constructor's namespace; values are
            // the file names they map to.
            return new Dictionary<string, string> {
                { Namespace + ".ExtensionManagerAsync.MenuPackage.pkgdef", "DevExpress.MenuPackage.Package.pkgdef" },
                { Namespace + ".ExtensionManagerAsync.MenuPackage.vsixmanifest", "extension.vsixmanifest" },
                { Namespace + ".ExtensionManagerAsync.MenuPackage.json", "manifest.json" }
            };
        }
    }
}
