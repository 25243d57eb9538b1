/*
 * Contract exposing a package's name, its assemblies and its resource-name mappings.
 */
using System.Collections.Generic;

namespace DevExpress.Package.Installer {
    public interface IPackageDescriptor {
        string PackageName { get; }
        string[] PackageAssemblies { get; }
        Dictionary<string, string> ResourcesDictionary { get; }
    }
}
