/*
 * Turns the Visual Studio instances reported by VSInstance into configurations, optionally
 * filtered by version, with every value fixed at creation.
 */
namespace DevExpress.Package.Installer {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using Microsoft.Win32;
    public class VSInstanceConfiguration : VSConfiguration {
        private string installDir, parameterName, versionString;
        private bool isInstalled;
        private Version version;
        /// <summary>
        /// Private, so instances come only from GetLocalConfigurations.
        /// </summary>
        private VSInstanceConfiguration() { }
        public static VSInstanceConfiguration[] GetLocalConfigurations() {
            return GetLocalConfigurations(null);
        }
        /// <summary>
        /// A null predicate accepts every version. The result has one slot per reported instance.
        /// Slots for null instances, for instances without a version, and for rejected versions
        /// stay null, so callers must skip nulls.
        /// </summary>
        public static VSInstanceConfiguration[] GetLocalConfigurations(Predicate<Version> acceptVsVersion) {
            List<VSInstance> instances = VSInstance.GetInstances();
            if(instances == null || instances.Count <= 0)
                return new VSInstanceConfiguration[0];
            VSInstanceConfiguration[] result = new VSInstanceConfiguration[instances.Count];
            for(int i = 0; i < instances.Count; i++) {
                VSInstance instance = instances[i];
                if(instance == null || instance.Version == null)
                    continue;
                if(acceptVsVersion == null || acceptVsVersion(instance.Version)) {
                    VSInstanceConfiguration cfg = new VSInstanceConfiguration();
                    cfg.installDir = instance.Path;
                    // Installed means the instance path is non-empty and the folder exists.
                    cfg.isInstalled = !string.IsNullOrEmpty(instance.Path) && Directory.Exists(instance.Path);
                    // Built from the major version only, so 15.x gives VS150.
                    cfg.parameterName = string.Format("VS{0}0", instance.Version.Major);
                    cfg.version = instance.Version;
                    cfg.versionString = instance.VersionString;
                    result[i] = cfg;
                }
            }
            return result;
        }
        public override string InstallDir { get { return installDir; } }
        public override bool IsInstalled { get { return isInstalled; } }
        public override string ParameterName { get { return parameterName; } }
        /// <summary>
        /// No separate value is kept; the same VS-major-0 name serves both properties.
        /// </summary>
        public override string VSVersionParameter { get { return ParameterName; } }
        public override string VersionString { get { return versionString; } }
        public override Version Version { get { return version; } }
    }
}
