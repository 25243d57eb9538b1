/*
 * Derives Visual Studio registry paths, install state and install folder from the version text,
 * the DTE ProgID and the tools environment variable that each concrete version supplies.
 */
namespace DevExpress.Package.Installer {
    using System.IO;
    using Microsoft.Win32;
    using System;

    public abstract class VSRegistryConfiguration : VSConfiguration {
        /// <summary>
        /// Example: a VersionString of 12.0 gives Software\Microsoft\VisualStudio\12.0, and the
        /// AssemblyFolders, Projects and Addins paths below append to it.
        /// </summary>
        public virtual string RegistryKey {
            get {
                return @"Software\Microsoft\VisualStudio\" + VersionString;
            }
        }

        /// <summary>
        /// Unlike the other paths, this one does not depend on the version.
        /// </summary>
        public virtual string AssemblyFoldersRegistryKey {
            get {
                return @"Software\Microsoft\.NETFramework\AssemblyFolders\DevExpress.Net";
            }
        }

        public virtual string AssemblyFoldersVersionedRegistryKey {
            get {
                return RegistryKey + @"\AssemblyFolders";
            }
        }

        public virtual string ProjectsRegistryKey {
            get {
                return RegistryKey + @"\Projects";
            }
        }

        public virtual string AddinsRegistryKey {
            get {
                return RegistryKey + @"\Addins";
            }
        }
        public abstract string WizardAppIDString { get; }
        public abstract string DTEProgID { get; }
        public abstract string VisualStudioEnvironmentVar { get; }

        /// <summary>
        /// Installed means HKEY_CLASSES_ROOT has a key named by DTEProgID; the opened key is
        /// disposed straight away.
        /// </summary>
        public override bool IsInstalled {
            get {
                using(RegistryKey classesRootRegistryKey = Registry.ClassesRoot.OpenSubKey(DTEProgID))
                    return (classesRootRegistryKey != null);
            }
        }

        /// <summary>
        /// Tries the InstallDir value from the version's HKLM key first, then the environment
        /// variable, and returns an empty string when neither yields a folder.
        /// </summary>
        public override string InstallDir {
            get {
                RegistryKey vsKey = Registry.LocalMachine.OpenSubKey(RegistryKey);
                if(vsKey != null) {
                    string installDir = (string)vsKey.GetValue(@"InstallDir");
                    vsKey.Close();
                    // Reduces InstallDir to the folder above Common7, so "X:\VS\Common7\IDE\"
                    // becomes "X:\VS\". A missing InstallDir, or one without Common7, falls
                    // through to the environment variable.
                    if(installDir != null && installDir.IndexOf(@"Common7") > 0)
                        return installDir.Remove(installDir.IndexOf(@"Common7"));
                }
                string envVar = VisualStudioEnvironmentVar;
                string newInstallDir = Environment.GetEnvironmentVariable(envVar);
                if(!string.IsNullOrEmpty(newInstallDir)) {
                    // The variable's value is cut at Common7 in the same way, so
                    // X:\VS\Common7\Tools\ becomes X:\VS\, and the result is used only if that
                    // folder exists.
                    newInstallDir = newInstallDir.Remove(newInstallDir.IndexOf(@"Common7"));
                    if(Directory.Exists(newInstallDir))
                        return newInstallDir;
                }
                return String.Empty;
            }
        }
    }
}
