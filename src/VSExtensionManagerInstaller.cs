/*
 * Carries out the per-configuration work for an extension placed in an IDE's Extensions folder.
 * Install hashes and copies the package files from the installer's folder and records the hashes
 * as JSON in the shared placeholder table. It then writes the embedded manifests with placeholders
 * filled, touches the extension change marker and stores the version in the registry. Uninstall
 * deletes the install directory, touches the marker and removes the product registry key, and
 * rollback simply runs uninstall. Subclasses supply the namespace, file list, resource map and
 * install directory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace DevExpress.Package.Installer {
    public abstract class VSExtensionManagerInstaller : VSExtensionManagerInstallerBase {
        protected abstract string PKGNamespace { get; }
        protected abstract IEnumerable<string> PackageAssemblies { get; }
        protected abstract Dictionary<string, string> ResourcesDictionary { get; }
        protected abstract string GetInstallDirectory(VSConfiguration configuration);

        /// <summary>
        /// Rewrites the marker with empty content only when exactly one such file sits directly in
        /// the folder. A failed write is ignored, but a missing folder makes Directory.GetFiles
        /// throw to the caller.
        /// </summary>
        protected void ResetVisualStudioVsixCache(string extensionsFolder) {
            const string resetCacheFileName = @"extensions.configurationchanged";
            string[] files = Directory.GetFiles(extensionsFolder, resetCacheFileName, SearchOption.TopDirectoryOnly);
            if(files.Length != 1) {
                //Skip reset cache because file not found.
                return;
            }
            string configurationChangedFile = files[0];
            try {
                File.WriteAllText(configurationChangedFile, string.Empty);
            }
            catch {
                //Skip if current visual studio uses this file.
            }
        }

        /// <summary>
        /// FilesJson must be set before ExtensionMgrRegistration so a (%#FilesJson#%) token
        /// receives this run's list. Example: present files a.dll and b.dll give
        /// {"fileName":"a.dll","sha256":"..."},{"fileName":"b.dll","sha256":"..."} with no
        /// enclosing brackets.
        /// </summary>
        protected void PrepareAssemblies(string installDirectory) {
            LogEntry();
            LogMessage(GetType().Name);
            try {
                StringBuilder hashSb = new StringBuilder();
                foreach (string assemblyFileName in PackageAssemblies) {
                    // A missing file yields an empty path, so File.Exists is false and the file is
                    // skipped.
                    string packageAssemblyPath = GetPackageAssemblyInstallFilePath(assemblyFileName);
                    if(File.Exists(packageAssemblyPath)) {
                        SHA256 sha256Alg = SHA256.Create();
                        string hashValue = string.Empty;

                        using(var fs = new
                            FileStream(packageAssemblyPath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                            byte[] hashBytes = sha256Alg.ComputeHash(fs);
                            // BitConverter gives dash-joined uppercase pairs such as "0A-FF";
                            // removing the dashes leaves 64 hex characters.
                            hashValue = BitConverter.ToString(hashBytes).Replace("-", string.Empty);
                        }

                        if(hashSb.Length > 0)
                            hashSb.Append(",");
                        hashSb.AppendFormat("{{\"fileName\":\"{0}\",\"sha256\":\"{1}\"}}", assemblyFileName, hashValue);

                        LogMessage("Coping assembly {0}", assemblyFileName);
                        string destinationPath = CopyAssembly(
                            packageAssemblyPath,
                            installDirectory
                        );
                        LogMessage("Copied to {0}", destinationPath);
                    }
                }
                // Each edition's FilesJson lists the files copied into its own folder.
                PackageProperties.Properties["FilesJson"] = hashSb.ToString();
                // Any exception here or in the loop is logged and swallowed, so InstallFeature
                // still resets the cache and writes the registry.
                ExtensionMgrRegistration(installDirectory);
            }
            catch(Exception e) {
                LogException(e);
            }
            finally {
                LogExit();
            }
        }

        /// <summary>
        /// Looks only in the folder holding the installer assembly, returning the full path or an
        /// empty string.
        /// </summary>
        protected string GetPackageAssemblyInstallFilePath(string assemblyFileName) {
            string installLocation = Path.GetDirectoryName(InstallerAssemblyLocation);
            LogMessage("Install dir: {0}", installLocation);
            installLocation = Path.Combine(installLocation, assemblyFileName);
            if(File.Exists(installLocation)) {
                LogMessage("Assembly found");

                return installLocation;
            }
            LogMessage("Assembly not found");

            return string.Empty;
        }

        /// <summary>
        /// Creates the destination folder if needed and overwrites an existing file; returns the
        /// copied path, or an empty string after logging a failure.
        /// </summary>
        string CopyAssembly(string sourceFile, string destinationPath)
        {
            try
            {
                var installedFile = Path.Combine(destinationPath, Path.GetFileName(sourceFile));
                // Create the directory to copy to, if it doesn't
                // already exist.
                if (!Directory.Exists(destinationPath))
                    Directory.CreateDirectory(destinationPath);

                // Copy the file.
                File.Copy(sourceFile, installedFile, true);

                return installedFile;
            }
            catch (Exception e)
            {
                LogException(e);
            }

            return string.Empty;
        }

        /// <summary>
        /// Null means no Version placeholder is added and no registry Version is written.
        /// </summary>
        protected virtual Version GetVersion() {
            return null;
        }

        /// <summary>
        /// Opens the HKLM product key for writing, creating it if absent, and sets Version only
        /// when one is known.
        /// </summary>
        void SaveInformationToRegistry() {
            LogEntry();
            LogMessage(GetType().Name);
            try {
                var mainKey = Registry.LocalMachine.OpenSubKey(RegistryProductKey, true) ?? Registry.LocalMachine.CreateSubKey(RegistryProductKey);
                if(mainKey != null) {
                    var ver = GetVersion();
                    if(ver != null)
                        mainKey.SetValue("Version", ver.ToString());
                    mainKey.Close();
                }
            }
            catch(Exception e) {
                LogException(e);
            }
            finally {
                LogExit();
            }
        }

        /// <summary>
        /// Clears attributes so read-only top-level files can be deleted, then removes the folder
        /// recursively; a missing folder is a no-op.
        /// </summary>
        protected void DeleteInstallationDirectory(string destinationFolderPath) {
            LogEntry();
            LogMessage(GetType().Name);
            try {
                if(Directory.Exists(destinationFolderPath)) {
                    var files = Directory.GetFiles(destinationFolderPath);
                    foreach(var file in files) {
                        LogMessage("Deleting file: {0}", file);
                        File.SetAttributes(file, FileAttributes.Normal);
                        File.Delete(file);
                    }
                    Directory.Delete(destinationFolderPath, true);
                }
            }
            catch(Exception e) {
                LogException(e);
            }
            finally {
                LogExit();
            }
        }

        /// <summary>
        /// The placeholder table is static and shared by every configuration, so the ContainsKey
        /// check stops a second configuration from calling Add on an existing key, which would
        /// throw.
        /// </summary>
        protected override void InstallFeature(VSConfiguration configuration, IDictionary stateSaver) {
            LogEntry();
            LogMessage(GetType().Name);
            try {
                var installDirectory = GetInstallDirectory(configuration);
                var ver = GetVersion();
                if(ver != null && !PackageProperties.Properties.ContainsKey("Version"))
                    PackageProperties.Properties.Add("Version", string.Format("{0}.{1}.{2}", ver.Major, ver.Minor, ver.Build));
                PrepareAssemblies(installDirectory);
                string extensionPath = GetExtensionPath(configuration);
                ResetVisualStudioVsixCache(extensionPath);
                SaveInformationToRegistry();
            }
            catch(Exception e) {
                LogException(e);
            }
            finally {
                LogExit();
            }
        }

        /// <summary>
        /// Any exception is logged and skips the remaining steps for this configuration.
        /// </summary>
        protected override void UninstallFeature(VSConfiguration configuration, IDictionary stateSaver) {
            LogEntry();
            LogMessage(GetType().Name);
            try {
                string installDirectory = GetInstallDirectory(configuration);
                DeleteInstallationDirectory(installDirectory);
                string extensionPath = GetExtensionPath(configuration);
                ResetVisualStudioVsixCache(extensionPath);
                DeleteInformationFromRegistry();
            }
            catch(Exception e) {
                LogException(e);
            }
            finally {
                LogExit();
            }
        }
        protected override void RollbackFeature(VSConfiguration configuration, IDictionary stateSaver) {
            LogEntry();
            UninstallFeature(configuration, stateSaver);
            LogExit();
        }
        protected void ExtensionMgrRegistration(string destinationFolder) {
            foreach(var item in ResourcesDictionary) {
                var buffer = ResourceUtils.GetResourceFileAsByte(item.Key);
                buffer = UpdateResource(buffer);
                string name = ResourceUtils.SaveByteToFile(buffer, item.Value, destinationFolder);
                LogMessage("Copied to {0}", name);
            }
        }

        /// <summary>
        /// Decodes the resource as UTF-8 and replaces each (%#Key#%) token with its table value;
        /// tokens with no entry stay as written.
        /// </summary>
        byte[] UpdateResource(byte[] resource) {
            string s = Encoding.UTF8.GetString(resource);
            foreach(var item in PackageProperties.Properties)
                s = s.Replace(string.Format("(%#{0}#%)", item.Key), item.Value);
            return Encoding.UTF8.GetBytes(s);
        }
        /// <summary>
        /// Example: InstallDir X gives X\Common7\IDE\Extensions; a null configuration gives an
        /// empty string.
        /// </summary>
        protected string GetExtensionPath(VSConfiguration configuration) {
            if(configuration == null)
                return string.Empty;
            return Path.Combine(configuration.InstallDir, @"Common7\IDE\Extensions");
        }
    }
}
