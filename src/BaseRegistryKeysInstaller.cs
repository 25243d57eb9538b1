/*
 * Installs and removes a product's registry keys and its helper assemblies as a
 * BasePackageInstaller. On install, InstallCore copies the listed assemblies from beside the
 * installer into DestinationFolderPath, runs the base install, then writes the loaded assembly's
 * version under Software\DevExpress\ plus the product name. The RegistryKeys feature applies every
 * RegistryKeysDocument entry by entry. Uninstall runs the base uninstall and registers installer
 * DLLs found under 10.1 and 10.2 setup folders. Only when no other installer remains registered
 * does it delete the copied files, the product key and older shared records. Nearly every step
 * catches and logs its own exceptions rather than rethrowing them, so failures show only in the
 * log.
 */
namespace DevExpress.Package.Installer {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Microsoft.Win32;
    using System.Reflection;
    using System.IO;

    /// <summary>
    /// Subclasses supply the product name, the main assembly, the assembly file list, the
    /// destination folder and the registry documents. The product key is built as
    /// Software\DevExpress\ plus RegistryProductName and is opened under HKEY_LOCAL_MACHINE.
    /// </summary>
    public abstract class BaseRegistryKeysInstaller : BasePackageInstaller {
        protected abstract string MainAssemblyPartialName { get; }
        protected abstract string RegistryProductName { get; }
        protected abstract string[] AssemblyFileNames { get; }
        protected abstract string InstallationFolderName { get; }
        protected abstract string DestinationFolderPath { get; }
        /// <summary>
        /// Documents are applied in array order on install, and again in array order on uninstall
        /// and on rollback.
        /// </summary>
        internal abstract RegistryKeysDocument[] RegistryKeysDocuments { get; }
        /// <summary>
        /// When a subclass returns false, InstallCore skips copying the files in AssemblyFileNames.
        /// </summary>
        protected virtual bool AssemblyMustBeCopied { get { return true; } }
        protected string RegistryDevExpressKey { get { return @"Software\DevExpress\"; } }
        /// <summary>
        /// For example, a RegistryProductName of X gives Software\DevExpress\X, which the version
        /// and save methods open under HKEY_LOCAL_MACHINE.
        /// </summary>
        protected override string RegistryProductKey { get { return RegistryDevExpressKey + RegistryProductName; } }

        public BaseRegistryKeysInstaller() { }

        protected override string FeatureName {
            get { return "RegistryKeys"; }
        }

        /// <summary>
        /// Turns an item's text into the object that SetValue stores. Bool uses Boolean.Parse, so
        /// only true or false (in any case) is accepted and anything else throws. Integer uses
        /// Convert.ToInt32, so "42" becomes 42 and a null text becomes 0. String passes the text
        /// through unchanged, and any other kind yields null.
        /// </summary>
        protected object ConvertKeyType(string val, RegistryItemKind type) {
            switch(type) {
                case RegistryItemKind.Bool:
                    return Boolean.Parse(val);
                case RegistryItemKind.Integer:
                    return Convert.ToInt32(val);
                case RegistryItemKind.String:
                    return val;
            }
            return null;
        }
        /// <summary>
        /// Subkey paths are relative to a root, so a key written as \Software\X is reduced to
        /// Software\X; only one leading backslash is removed.
        /// </summary>
        private string RemoveLeadingBackSlash(string input) {
            if(input.StartsWith("\\")) return input.Substring(1);
            return input;
        }
        /// <summary>
        /// Maps the entry's RootKey to a hive. Only the short and long names of HKLM and HKCR are
        /// recognised; any other value, null included, falls back to HKEY_LOCAL_MACHINE.
        /// </summary>
        private RegistryKey GetRegistryRoot(RegistryEntry entry) {
            switch (entry.RootKey) {
                case "HKLM":
                case "HKEY_LOCAL_MACHINE":
                    return Registry.LocalMachine;
                case "HKCR":
                case "HKEY_CLASSES_ROOT":
                    return Registry.ClassesRoot;
                default:
                    return Registry.LocalMachine;
            }
        }
        /// <summary>
        /// Creates or opens the entry's key and writes each item as a value. An exception is logged
        /// with the key path and stops only the remaining items of this entry, and the key handle
        /// is closed in every case.
        /// </summary>
        protected void InstallRegistryEntry(RegistryEntry entry) {
            LogEntry();
            try {
                string path = RemoveLeadingBackSlash(entry.Key);
                LogMessage("EntryKey: {0}", path);

                RegistryKey rk = null;
                try {
                    RegistryKey rootKey = GetRegistryRoot(entry);
                    // CreateSubKey opens the key if it already exists, so installing over existing
                    // keys overwrites their values instead of failing.
                    rk = rootKey.CreateSubKey(path);

                    if(entry.RegistryItems != null)
                        foreach(RegistryItem item in entry.RegistryItems) {
                            object val = ConvertKeyType(item.Value, item.Type);

                            if(val == null)
                                LogMessage("Setting Value: {0} to null", item.Name);
                            else
                                LogMessage("Setting Value: {0} to {1}", item.Name, val.ToString());

                            // The marker text %empty_string% stands for an empty value. It is
                            // replaced after logging, so the log shows the marker rather than the
                            // empty string.
                            if(val.ToString() == "%empty_string%")
                                val = String.Empty;

                            // An item with an empty name sets the key's default value.
                            rk.SetValue(item.Name, val);
                        }
                }
                catch(Exception e) {
                    LogMessage(e.Message + "\nKey=" + path);
                }
                finally {
                    if(rk != null)
                        rk.Close();
                }
            } finally {
                LogExit();
            }
        }
        /// <summary>
        /// Reverses InstallRegistryEntry by deleting each named value. The key itself is removed
        /// only when it has no subkeys and either no values are left, or just one is left while the
        /// entry listed an unnamed item.
        /// </summary>
        protected void UnInstallRegistryEntry(RegistryEntry entry) {
            if(entry == null) return;
            LogEntry();
            try {
                string path = RemoveLeadingBackSlash(entry.Key);

                try {
                    RegistryKey rootKey = GetRegistryRoot(entry);
                    RegistryKey rk = rootKey.OpenSubKey(path, true);

                    bool bEmptyValueSpecified = false;
                    if(entry.RegistryItems != null)
                        foreach(RegistryItem item in entry.RegistryItems) {
                            // An unnamed item stands for the key's default value, which is not
                            // deleted here; it only lets the key be removed while that single
                            // value remains. DeleteValue with false ignores values that are
                            // already gone.
                            if(String.IsNullOrEmpty(item.Name))
                                bEmptyValueSpecified = true;
                            else
                                rk.DeleteValue(item.Name, false);
                        }

                    // Example: an entry lists an unnamed item and Path. After Path is deleted the
                    // key holds one value and no subkeys, so the key is deleted; if another value
                    // or a subkey remains, the key is kept.
                    if(rk.SubKeyCount == 0 && (rk.ValueCount == 0 ||
                        (rk.ValueCount == 1 && bEmptyValueSpecified))) {
                        // The handle is closed before DeleteSubKey removes the key from its root.
                        rk.Close();
                        rootKey.DeleteSubKey(path);
                    }
                    else
                        rk.Close();
                }
                catch(Exception e) {
                    LogMessage(e.Message + "\nKey=" + entry.Key);
                }
            } finally {
                LogExit();
            }
        }
        /// <summary>
        /// ProcessProperties receives this installer and runs before the document's RegistryKeys
        /// are enumerated, on install and uninstall alike.
        /// </summary>
        protected void InstallRegistryDocument(RegistryKeysDocument doc) {
            LogEntry();
            try {
                doc.ProcessProperties(this);
                foreach(RegistryEntry entry in doc.RegistryKeys)
                    InstallRegistryEntry(entry);
            } finally {
                LogExit();
            }
        }
        protected void UnInstallRegistryDocument(RegistryKeysDocument doc) {
            LogEntry();
            try {
                doc.ProcessProperties(this);
                foreach(RegistryEntry entry in doc.RegistryKeys)
                    UnInstallRegistryEntry(entry);
            } finally {
                LogExit();
            }
        }
        /// <summary>
        /// Each entry catches its own failures, so a failed entry is logged and later entries and
        /// documents still run.
        /// </summary>
        public void InstallRegistryDocuments() {
            LogEntry();
            try {
                foreach(RegistryKeysDocument doc in RegistryKeysDocuments)
                    InstallRegistryDocument(doc);
            } finally {
                LogExit();
            }
        }
        public void UnInstallRegistryDocuments() {
            LogEntry();
            try {
                foreach(RegistryKeysDocument doc in RegistryKeysDocuments)
                    UnInstallRegistryDocument(doc);
            } finally {
                LogExit();
            }
        }
        protected override void InstallFeature(VSConfiguration cfg, IDictionary stateSaver) {
            LogEntry();
            try {
                LogMessage("Installing registry keys!");
                InstallRegistryDocuments();
            } finally {
                LogExit();
            }
        }
        protected override void UninstallFeature(VSConfiguration cfg, IDictionary stateSaver) {
            LogEntry();
            try {
                LogMessage("Uninstalling registry keys!");
                UnInstallRegistryDocuments();
            } finally {
                LogExit();
            }
        }
        /// <summary>
        /// Rollback of this feature removes the keys the same way uninstall does.
        /// </summary>
        protected override void RollbackFeature(VSConfiguration cfg, IDictionary stateSaver) {
            LogEntry();
            try {
                LogMessage("Rolling back  registry keys installation!");
                UnInstallRegistryDocuments();
            } finally {
                LogExit();
            }
        }
        private Version emptyVersion = new Version(0, 0, 0, 0);
        private Version EmptyVersion { get { return emptyVersion; } }
        /// <summary>
        /// Both properties compute a fresh value on each read, loading the assembly or opening the
        /// registry again.
        /// </summary>
        protected Version InstalledVersion { get { return GetInstalledVersion(); } }
        protected Version Version { get { return GetVersion(); } }

        /// <summary>
        /// Reads the version of the assembly found by MainAssemblyPartialName; a missing assembly
        /// or any exception gives 0.0.0.0.
        /// </summary>
        protected Version GetVersion() {
            LogEntry();
            try {
                Assembly asm = Assembly.LoadWithPartialName(MainAssemblyPartialName);
                if(asm != null)
                    return asm.GetName().Version;
                return EmptyVersion;
            } catch(Exception e) {
                LogException(e);
                return EmptyVersion;
            } finally {
                LogExit();
            }
        }
        protected Version GetInstalledVersion() {
            LogEntry();
            try {
                RegistryKey localMachine = Registry.LocalMachine;
                RegistryKey installedProductKey = localMachine.OpenSubKey(RegistryProductKey);
                if(installedProductKey != null) {
                    object installedVersion = installedProductKey.GetValue("Version");
                    installedProductKey.Close();
                    if(installedVersion != null)
                        return new Version(installedVersion.ToString());
                }
                return EmptyVersion;
            } catch(Exception e) {
                LogException(e);
                return EmptyVersion;
            } finally {
                LogExit();
            }
        }
        protected override bool CanInstall() {
            LogEntry();
            LogMessage(this.GetType().Name);
            try {
                Version assemblyVersion = Version;
                Version installedVersion = InstalledVersion;
                LogMessage("Version: {0}", assemblyVersion.ToString());
                LogMessage("InstalledVersion: {0}", installedVersion.ToString());
                return assemblyVersion >= installedVersion;
            } catch(Exception e) {
                LogException(e);
            } finally {
                LogExit();
            }
            return false;
        }
        /// <summary>
        /// Uninstall is allowed only while no other installer is registered, and an exception also
        /// refuses it.
        /// </summary>
        protected override bool CanUnInstall() {
            LogEntry();
            LogMessage(this.GetType().Name);
            try {
                return !IsAnotherInstallersRegistered();
            } catch(Exception e) {
                LogException(e);
            } finally {
                LogExit();
            }
            return false;
        }
        protected override void Uninstall(VSConfiguration cfg, IDictionary stateSaver) {
            LogEntry();
            LogMessage(this.GetType().Name);
            try {
                LogMessage("Calling base Uninstall");
                base.Uninstall(cfg, stateSaver);
            } catch(Exception e) {
                LogException(e);
            } finally {
                LogExit();
            }
        }
        /// <summary>
        /// For each listed file that exists beside the installer assembly, copies it into
        /// DestinationFolderPath, closes the source stream, then calls ExtensionMgrRegistration
        /// with the file name. Missing files are skipped. An exception is logged and ends the loop,
        /// leaving later files uncopied.
        /// </summary>
        protected void PrepareAssemblies() {
            LogEntry();
            LogMessage(this.GetType().Name);
            try {
                if(AssemblyFileNames == null || AssemblyFileNames.Length == 0)
                    return;
                foreach(string assemblyFileName in AssemblyFileNames) {
                    Stream assemblyStream = ExtractAssembly(assemblyFileName);
                    if(assemblyStream != null) {
                        LogMessage("Coping assembly {0}", assemblyFileName);
                        string assemblyPath = CopyAssembly(assemblyStream, assemblyFileName);
                        assemblyStream.Close();
                        LogMessage("Copied to {0}", assemblyPath);
                        ExtensionMgrRegistration(assemblyFileName);
                    }
                }
            } catch(Exception e) {
                LogException(e);
            } finally {
                LogExit();
            }
        }
        /// <summary>
        /// Empty here; subclasses can override it to act after each assembly is copied.
        /// </summary>
        protected virtual void ExtensionMgrRegistration(string assemblyFileName) { }
        /// <summary>
        /// Opens the named file in the folder of InstallerAssemblyLocation for reading. It returns
        /// null when Context or its Parameters are null or when the file is absent. The caller
        /// closes the returned stream.
        /// </summary>
        private Stream ExtractAssembly(string assemblyFileName) {
            if(Context == null) {
                LogMessage("Context is null");
                return null;
            }
            if(Context.Parameters == null) {
                LogMessage("Context.Parameters is null");
                return null;
            }
            string assemblyDir = Path.GetDirectoryName(InstallerAssemblyLocation);
            LogMessage("Install dir: {0}", assemblyDir);
            assemblyDir = Path.Combine(assemblyDir, assemblyFileName);
            if(File.Exists(assemblyDir)) {
                LogMessage("Assembly found");
                return new FileStream(assemblyDir, FileMode.Open, FileAccess.Read);
            }
            LogMessage("Assembly not found");
            return null;
        }
        /// <summary>
        /// Creates DestinationFolderPath if needed and returns the full path that was written. A
        /// null stream or an empty name returns null without writing anything.
        /// </summary>
        private string CopyAssembly(Stream assemblyStream, string assemblyFileName) {
            if(assemblyStream == null || string.IsNullOrEmpty(assemblyFileName))
                return null;
            string destinationFolderPath = DestinationFolderPath;
            if(!Directory.Exists(destinationFolderPath))
                Directory.CreateDirectory(destinationFolderPath);
            string assemblyPath = Path.Combine(destinationFolderPath, assemblyFileName);
            CopyAssemblyToPath(assemblyStream, assemblyPath);
            return assemblyPath;
        }
        /// <summary>
        /// FileMode.Create truncates an existing file, so a second install overwrites the earlier
        /// copy. Data is copied through a 32768-byte buffer until Read returns 0.
        /// </summary>
        private void CopyAssemblyToPath(Stream assemblyStream, string path) {
            using(Stream targetStream = new FileStream(path, FileMode.Create)) {
                byte[] bytes = new byte[32768];
                int read;
                while((read = assemblyStream.Read(bytes, 0, bytes.Length)) > 0) {
                    targetStream.Write(bytes, 0, read);
                }
            }
        }
        /// <summary>
        /// Assemblies are copied before the base install, and the version is saved only after it. A
        /// base install that throws therefore skips the save, and its exception is logged, not
        /// rethrown.
        /// </summary>
        protected override void InstallCore(VSConfiguration cfg, IDictionary stateSaver) {
            LogEntry();
            LogMessage(this.GetType().Name);
            try {
                if(AssemblyMustBeCopied)
                    PrepareAssemblies();
                base.InstallCore(cfg, stateSaver);
                SaveInformationToRegistry();
            } catch(Exception e) {
                LogException(e);
            } finally {
                LogExit();
            }
        }
        /// <summary>
        /// Opens the product key for writing, or creates it when absent, and stores the current
        /// assembly version as the Version string that GetInstalledVersion reads later.
        /// </summary>
        private void SaveInformationToRegistry() {
            LogEntry();
            LogMessage(this.GetType().Name);
            try {
                RegistryKey productKey = Registry.LocalMachine.OpenSubKey(RegistryProductKey, true);
                if(productKey == null)
                    productKey = Registry.LocalMachine.CreateSubKey(RegistryProductKey);
                if(productKey != null) {
                    productKey.SetValue("Version", Version.ToString());
                    // Installers from 10.1 or 10.2 setups are registered on install only when a
                    // subclass enables this flag. FindAndRegisterOldInstallers also closes the key
                    // on its normal path.
                    if(EnableCompatibilityWithVersion_10_1_Or_10_2)
                        FindAndRegisterOldInstallers(productKey);
                    productKey.Close();
                }
            } catch(Exception e) {
                LogException(e);
            } finally {
                LogExit();
            }
        }
        /// <summary>
        /// Deletes each listed file from DestinationFolderPath and, after each deletion, removes
        /// the folder once it holds no files. An exception is logged and ends the loop.
        /// </summary>
        protected void RemoveAssemblies() {
            LogEntry();
            LogMessage(this.GetType().Name);
            try {
                string[] assemblyFileNames = AssemblyFileNames;
                if(assemblyFileNames == null || assemblyFileNames.Length == 0)
                    return;
                foreach(string assemblyFileName in assemblyFileNames) {
                    DeleteAssembly(assemblyFileName);
                    DeleteDestinationFolderIfEmpty();
                }
            } catch(Exception e) {
                LogException(e);
            } finally {
                LogExit();
            }
        }
        private void DeleteAssembly(string assemblyFileName) {
            string assemblyPath = Path.Combine(DestinationFolderPath, assemblyFileName);
            if(File.Exists(assemblyPath))
                File.Delete(assemblyPath);
        }
        /// <summary>
        /// Only files directly in the folder are counted. The delete is recursive, so any
        /// subfolders are removed with it.
        /// </summary>
        private void DeleteDestinationFolderIfEmpty() {
            if(Directory.Exists(DestinationFolderPath) &&
               Directory.GetFiles(DestinationFolderPath).Length == 0)
                Directory.Delete(DestinationFolderPath, true);
        }
        /// <summary>
        /// The base uninstall runs first. The product key is then opened or created, and installers
        /// from 10.1 or 10.2 setups are registered whatever the compatibility flag says. Files,
        /// registry records, old shared records and the extension registration are removed only if
        /// IsAnotherInstallersRegistered then reports false.
        /// </summary>
        protected override void UninstallCore(VSConfiguration cfg, IDictionary stateSaver) {
            LogEntry();
            LogMessage(this.GetType().Name);
            try {
                base.UninstallCore(cfg, stateSaver);
                RegistryKey installedProductKey = Registry.LocalMachine.CreateSubKey(RegistryProductKey);
                if(installedProductKey != null)
                    FindAndRegisterOldInstallers(installedProductKey);
                if(!IsAnotherInstallersRegistered()) {
                    RemoveAssemblies();
                    DeleteInformationFromRegistry();
                    DeleteRecordsCreatedByOldInstallers();
                    RemoveExtensionManagerRegistration();
                }
            } catch(Exception e) {
                LogException(e);
            } finally {
                LogExit();
            }
        }
        /// <summary>
        /// Empty hook, called last in a full uninstall.
        /// </summary>
        protected virtual void RemoveExtensionManagerRegistration() {
        }
        /// <summary>
        /// Rollback reuses Uninstall, which calls base.Uninstall and logs any exception.
        /// </summary>
        protected override void Rollback(VSConfiguration cfg, IDictionary stateSaver) {
            LogEntry();
            LogMessage(this.GetType().Name);
            try {
                Uninstall(cfg, stateSaver);
            } catch(Exception e) {
                LogException(e);
            } finally {
                LogExit();
            }
        }
        private string RegistryRefCountName { get { return "RefCount"; } }
        protected virtual bool EnableCompatibilityWithVersion_10_1_Or_10_2 { get { return false; } }
        /// <summary>
        /// Collects an IDETools\System folder for each subkey of Software\DevExpress\IDETools whose
        /// name contains 10.1 or 10.2, taking the folder beside that subkey's SetupFilePath.
        /// Example: a SetupFilePath of X:\Setup\setup.exe gives X:\Setup\IDETools\System. Returns
        /// null, not an empty list, when the root key is absent, has no subkeys, nothing matches,
        /// or an exception occurs.
        /// </summary>
        private List<string> GetIDESetupFolders() {
            List<string> setupFolders = null;
            LogMessage(this.GetType().Name);
            try {
                RegistryKey idetoolsRootKey = Registry.LocalMachine.OpenSubKey(@"Software\DevExpress\IDETools\");
                if(idetoolsRootKey == null)
                    return null;
                string[] subkeys = idetoolsRootKey.GetSubKeyNames();
                idetoolsRootKey.Close();
                if(subkeys == null || subkeys.Length == 0)
                    return null;
                for(int i = 0; i < subkeys.Length; i++) {
                    string currentKey = string.Format(@"{0}{1}\", @"Software\DevExpress\IDETools\", subkeys[i]);
                    if(currentKey.Contains(@"10.1") || currentKey.Contains(@"10.2")) {
                        RegistryKey idetoolsVersionRootKey = Registry.LocalMachine.OpenSubKey(currentKey);
                        if(idetoolsVersionRootKey != null) {
                            string setupFilePath = idetoolsVersionRootKey.GetValue("SetupFilePath") as string;
                            idetoolsVersionRootKey.Close();
                            if(!string.IsNullOrEmpty(setupFilePath)) {
                                if(setupFolders == null)
                                    setupFolders = new List<string>();
                                setupFolders.Add(Path.Combine(Path.GetDirectoryName(setupFilePath), @"IDETools\System"));
                            }
                        }
                    }
                }
                return setupFolders;
            } catch(Exception e) {
                LogException(e);
                return null;
            } finally {
                LogExit();
            }
        }
        /// <summary>
        /// Searches the folder and all its subfolders. A missing folder throws, which the caller
        /// logs, ending its scan.
        /// </summary>
        private string[] FindInstallers(string sourceFolder, string installerName) {
            return Directory.GetFiles(sourceFolder, installerName, SearchOption.AllDirectories);
        }
        /// <summary>
        /// Writes RefCount as a string first, then registers each Assistant installer DLL found in
        /// the collected setup folders that is not already registered. The given key is closed only
        /// when no exception occurs.
        /// </summary>
        private void FindAndRegisterOldInstallers(RegistryKey key) {
            LogMessage(this.GetType().Name);
            try {
                key.SetValue(RegistryRefCountName, "99999", RegistryValueKind.String);
                string assistantInstallerDllName = @"DevExpress.Assistant.Installer.dll";
                List<string> setupFolders = GetIDESetupFolders();
                if(setupFolders != null && setupFolders.Count != 0) {
                    for(int i = 0; i < setupFolders.Count; i++) {
                        string[] installers = FindInstallers(setupFolders[i], assistantInstallerDllName);
                        foreach(string installerPath in installers) {
                            if(File.Exists(installerPath)) {
                                if(!IsInstallerAlreadyRegistered(installerPath))
                                    RegisterInstaller(installerPath);
                            }
                        }
                    }
                }
                key.Close();
            } catch(Exception e) {
                LogException(e);
            } finally {
                LogExit();
            }
        }
        /// <summary>
        /// GAC removal and folder removal each catch their own exceptions, so the second runs even
        /// when the first fails.
        /// </summary>
        private void DeleteRecordsCreatedByOldInstallers() {
            LogEntry();
            LogMessage(this.GetType().Name);
            try {
                DeleteAssemblyFromGac();
                DeleteSharedComponent();
            } catch(Exception e) {
                LogException(e);
            } finally {
                LogExit();
            }
        }
        private void DeleteAssemblyFromGac() {
            LogEntry();
            LogMessage(this.GetType().Name);
            try {
                CommonFiles.FusionInstall.RemoveAssemblyFromCache(MainAssemblyPartialName);
            } catch(Exception e) {
                LogException(e);
            } finally {
                LogExit();
            }
        }
        /// <summary>
        /// Removes DevExpress\DXAssistant under Common Program Files, with all its contents, if the
        /// folder is present.
        /// </summary>
        private void DeleteSharedComponent() {
            LogEntry();
            LogMessage(this.GetType().Name);
            try {
                string commonProgramFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
                string assistantFolderPath = Path.Combine(commonProgramFilesPath, @"DevExpress\DXAssistant");
                if(Directory.Exists(assistantFolderPath))
                    Directory.Delete(assistantFolderPath, true);
            } catch(Exception e) {
                LogException(e);
            } finally {
                LogExit();
            }
        }
    }
}
