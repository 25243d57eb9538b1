/*
 * Holds fixed names for the package assemblies, registry product and install folder, plus one
 * static, mutable table of placeholder values. UpdateResource replaces each (%#Key#%) token in the
 * manifest resources with the matching value. Install code adds Version and FilesJson to this same
 * table at run time, so every installer in the process sees those additions.
 */
using System.Collections.Generic;

namespace DevExpress.Package.Installer {
    public static class PackageProperties {
        public const string PackageDllName = "DevExpress.Menu.Package.dll";
        public const string PackageAsyncDllName = "DevExpress.Menu.Async.Package.dll";
        public const string RegistryProductName = "RalnoLin";

        public const string InstallationFolderName = @"DevExpress\RalnoLin\";

        public const string MainAssemblyPartialName = "DevExpress.Menu.Package";

        public static readonly Dictionary<string, string> Properties = new Dictionary<string, string> {
            {"AssemblyVersion", "1.0.0.0"},
            {"PublicKeyToken", "35c9f04b7764aa3d"},
            {"PackageName", MainAssemblyPartialName},
            {"AssemblyName", "[PackageName], Version=[AssemblyVersion], Culture=neutral, PublicKeyToken=[PublicKeyToken], processorArchitecture=MSIL"},
            {"PackageGuid", "{8b0d07e8-bd3d-4c9a-b065-5378b0bb7c7d}"},
            {"ClassName", "DevExpress.Menu.Package.VSPackage"},
            {"CompanyName", "Example Tools Inc."},
            {"ProductName", "DevExpress Menu"},
            {"AutoLoadContext", "{ADFC4E64-0397-11D1-9F4E-00A0C911004F}"},
            { "PackageDllName", PackageDllName },
            { "PackageAsyncDllName", PackageAsyncDllName },
        };
    }
}
