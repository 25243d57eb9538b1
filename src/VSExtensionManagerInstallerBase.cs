/*
 * Adapts the .NET Installer lifecycle to a list of IDE configurations. Install, Uninstall and
 * Rollback first run the base Installer step, then loop over the installed configurations,
 * filtering each and calling the Before, Feature and After hooks that subclasses override.
 * Installers that share files record their assembly path as an Installer_ value under one HKLM
 * product key, so uninstall can tell whether another still needs them. A name-value Properties
 * table is seeded from the context parameters. All logging goes to the install context, tagged
 * with the calling method's name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Configuration.Install;
using System.Reflection;
using Microsoft.Win32;

namespace DevExpress.Package.Installer {
    public abstract class VSExtensionManagerInstallerBase : System.Configuration.Install.Installer {
        /// <summary>
        /// Set by Rollback and never cleared; read through IsRollback.
        /// </summary>
        bool isRollback;
        /// <summary>
        /// Holds the configuration of the current loop iteration and is used only for log text
        /// here.
        /// </summary>
        VSConfiguration currentCfg;
        protected abstract void InstallFeature(VSConfiguration configuration, IDictionary stateSaver);
        protected abstract void UninstallFeature(VSConfiguration configuration, IDictionary stateSaver);
        protected abstract void RollbackFeature(VSConfiguration configuration, IDictionary stateSaver);
        /// <summary>
        /// Holds only installed configurations, and every lifecycle loop walks them in insertion
        /// order.
        /// </summary>
        List<VSConfiguration> configurations = new List<VSConfiguration>();
        /// <summary>
        /// Path of the assembly containing this code: the value stored in the registry and the
        /// folder where package files are looked up.
        /// </summary>
        protected string InstallerAssemblyLocation { get { return Assembly.GetExecutingAssembly().Location; } }
        /// <summary>
        /// A new GUID gives value names such as Installer_&lt;guid&gt;; an empty argument gives the
        /// Installer_ prefix used to spot installer entries.
        /// </summary>
        protected string InstallerNamePattern { get { return "Installer_{0}"; } }

        /// <summary>
        /// Frame 0 is this method and frame 1 is LogEntry or LogExit, so frame 2 is their caller.
        /// </summary>
        string GetProcName() {
            StackFrame sf = new StackTrace().GetFrame(2);
            return sf.GetMethod().Name;
        }

        /// <summary>
        /// Drops configurations whose IsInstalled is false; an exception, such as one from a null
        /// argument, is logged and nothing is added.
        /// </summary>
        protected void AddConfiguration(VSConfiguration configuration) {
            LogEntry();
            try {
                LogMessage("Adding configuration: {0}", configuration.VersionString);
                if(!configuration.IsInstalled) {
                    LogMessage("Configuration is not installed skipping!");
                    return;
                }
                LogMessage("Configuration is installed!");
                this.configurations.Add(configuration);
            }
            catch(Exception e) {
                LogException(e);
            }
            LogExit();
        }
        /// <summary>
        /// Names already present keep their first value, so repeated calls from each lifecycle
        /// method add nothing twice. Context.Parameters is a StringDictionary, so names arrive in
        /// lower case.
        /// </summary>
        protected void AddContextProperties() {
            if(Context == null || Context.Parameters == null)
                return;
            foreach(DictionaryEntry de in Context.Parameters) {
                AddProperty((string)de.Key, (string)de.Value);
            }
        }
        /// <summary>
        /// Properties must be assigned before AddContextProperties runs, or AddProperty would call
        /// CreateProperties again endlessly.
        /// </summary>
        protected void CreateProperties() {
            Properties = new Properties();
            AddContextProperties();
        }
        internal Properties Properties { get; private set; }
        /// <summary>
        /// The first value stored under a name wins, and each new value passes through
        /// Properties.Process before storage.
        /// </summary>
        protected void AddProperty(string name, string value) {
            if(this.Properties == null)
                CreateProperties();
            if(!this.Properties.ContainsProperty(name))
                this.Properties.Add(new Property(name, Properties.Process(value)));

        }
        /// <summary>
        /// The extension installers' registry data lives under HKLM\Software\DevExpress\RalnoLin;
        /// the registry installers name their own product key.
        /// </summary>
        protected virtual string RegistryProductKey
        {
            get { return string.Format(@"Software\DevExpress\{0}", PackageProperties.RegistryProductName); }
        }

        /// <summary>
        /// Returns the name of the first value whose data equals the path, ignoring case; a missing
        /// key, no match or any error gives an empty string.
        /// </summary>
        protected string GetInstallerKeyNameByPath(string installerPath) {
            LogEntry();
            LogMessage(GetType().Name);
            try {
                var productKey = Registry.LocalMachine.OpenSubKey(RegistryProductKey, true);
                if(productKey == null)
                    return string.Empty;
                string[] keyNames = productKey.GetValueNames();
                foreach(string keyName in keyNames) {
                    if (string.Equals(productKey.GetValue(keyName) as string, installerPath, StringComparison.InvariantCultureIgnoreCase)) {
                        return keyName;
                    }
                }
                return string.Empty;
            }
            catch(Exception e) {
                LogException(e);
                return string.Empty;
            }
            finally {
                LogExit();
            }
        }

        protected bool IsInstallerAlreadyRegistered(string installerAssemblyLocation) {
            LogEntry();
            try {
                return !string.IsNullOrEmpty(GetInstallerKeyNameByPath(installerAssemblyLocation));
            }
            catch(Exception e) {
                LogException(e);
                return false;
            }
            finally {
                LogExit();
            }
        }

        /// <summary>
        /// Deletes only this installer's own value, leaving the key and other entries.
        /// </summary>
        protected void UnRegisterInstaller() {
            LogEntry();
            LogMessage(GetType().Name);
            try {
                var productKey = Registry.LocalMachine.OpenSubKey(RegistryProductKey, true);
                if(productKey == null)
                    return;
                var installerName = GetInstallerKeyNameByPath(InstallerAssemblyLocation);
                if(!string.IsNullOrEmpty(installerName))
                    productKey.DeleteValue(installerName);
                productKey.Close();
            }
            catch(Exception e) {
                LogException(e);
            }
            finally {
                LogExit();
            }
        }

        /// <summary>
        /// Adds an Installer_&lt;new GUID&gt; value unless some value already holds the path, so
        /// reinstalling from one location keeps a single entry.
        /// </summary>
        protected void RegisterInstaller(string installerAssemblyLocation) {
            LogEntry();
            LogMessage(GetType().Name);
            RegistryKey mainKey = null;
            try {
                mainKey = Registry.LocalMachine.OpenSubKey(RegistryProductKey, true) ?? Registry.LocalMachine.CreateSubKey(RegistryProductKey);
                if(mainKey == null)
                    return;
                if(!IsInstallerAlreadyRegistered(installerAssemblyLocation)) {
                    string valueName = string.Format(InstallerNamePattern, Guid.NewGuid());
                    mainKey.SetValue(valueName, installerAssemblyLocation);
                }
            }
            catch(Exception e) {
                LogException(e);
            }
            finally {
                if(mainKey != null)
                    mainKey.Close();
                LogExit();
            }
        }
        /// <summary>
        /// Looks for other installer entries under the product key, ignoring this installer's own.
        /// An entry whose file no longer exists is deleted on the way, so stale registrations do
        /// not block removal. A failed scan counts as another installer, so the shared files stay.
        /// </summary>
        protected bool IsAnotherInstallersRegistered() {
            LogEntry();
            LogMessage(this.GetType().Name);
            RegistryKey installedProductKey = null;
            try {
                installedProductKey = Registry.LocalMachine.OpenSubKey(RegistryProductKey, true);
                if(installedProductKey == null)
                    return false;
                string valueName = GetInstallerKeyNameByPath(InstallerAssemblyLocation);
                string[] valueNames = installedProductKey.GetValueNames();
                // Example: Installer_A holds this file's path, Installer_B points to a deleted
                // file, and Version holds a version string. A is skipped as this installer's own
                // entry, B is deleted, Version is ignored, and the result is false.
                foreach(string name in valueNames)
                    if(!name.Equals(valueName) &&
                       name.Contains(string.Format(InstallerNamePattern, string.Empty))) {
                        string installerPath = installedProductKey.GetValue(name) as string;
                        if(!string.IsNullOrEmpty(installerPath) && File.Exists(installerPath))
                            return true;
                        installedProductKey.DeleteValue(name);
                    }
                return false;
            }
            catch(Exception e) {
                LogException(e);
                return true;
            }
            finally {
                if(installedProductKey != null)
                    installedProductKey.Close();
                LogExit();
            }
        }
        /// <summary>
        /// Removes the whole product key, including every installer entry and Version, after a
        /// read-only open shows that it exists.
        /// </summary>
        protected void DeleteInformationFromRegistry() {
            LogEntry();
            LogMessage(GetType().Name);
            try {
                var key = Registry.LocalMachine.OpenSubKey(RegistryProductKey);
                if(key != null) {
                    key.Close();
                    Registry.LocalMachine.DeleteSubKeyTree(RegistryProductKey);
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
        /// Runs the rollback hooks for each configuration; Rollback below runs this method.
        /// </summary>
        protected virtual void InternalRollback(IDictionary savedState) {
            // Exceptions are logged and swallowed, so a failing configuration ends the loop
            // without reaching the host.
            LogEntry();
            AddContextProperties();
            try {
                foreach(var cfg in configurations) {
                    currentCfg = cfg;
                    LogMessage("currentConfiguration=" + currentCfg.VersionString);
                    if(!ShouldRollbackConfiguration(cfg)) {
                        LogMessage("Confuguration disabled to rollback");
                        continue;
                    }
                    BeforeRollbackFeature(cfg);
                    RollbackFeature(cfg, savedState);
                    AfterRollbackFeature(cfg);
                }
            }
            catch(Exception e) {
                LogException(e);
            }
            LogExit();
        }
        /// <summary>
        /// This installer's registry entry is removed before the loop, so
        /// ShouldUninstallConfiguration overrides that count entries see only other installers.
        /// Failures are logged and rethrown.
        /// </summary>
        protected virtual void InternalUninstall(IDictionary savedState) {
            LogEntry();
            try {
                AddContextProperties();
                UnRegisterInstaller();
                foreach(var cfg in configurations) {
                    currentCfg = cfg;
                    LogMessage("currentConfiguration=" + currentCfg.VersionString);
                    if(!ShouldUninstallConfiguration(cfg)) {
                        LogMessage("Confuguration disabled to uninstall");
                        continue;
                    }
                    BeforeUninstallFeature(cfg);
                    UninstallFeature(cfg, savedState);
                    AfterUninstallFeature(cfg);
                }
            }
            catch(Exception e) {
                LogException(e);
                throw;
            }
            LogExit();
        }
        /// <summary>
        /// Registration happens only after every edition is processed and is skipped if the loop
        /// throws; the failure then goes on to the host, which rolls back.
        /// </summary>
        protected virtual void InternalInstall(IDictionary stateSaver) {
            LogEntry();
            AddContextProperties();
            try {
                foreach(VSConfiguration cfg in configurations) {
                    currentCfg = cfg;
                    LogMessage("currentConfiguration=" + currentCfg.VersionString);
                    // Installs a configuration only when both the context parameters and the
                    // subclass filter allow it.
                    if(!IsConfigurationEnabledToInstall(cfg) || !ShouldInstallConfiguration(cfg)) {
                        LogMessage("Confuguration disabled to install");
                        continue;
                    }
                    BeforeInstallFeature(cfg);
                    InstallFeature(cfg, stateSaver);
                    AfterInstallFeature(cfg);
                }
                RegisterInstaller(InstallerAssemblyLocation);
            }
            catch(Exception e) {
                LogException(e);
                throw;
            }
            LogExit();
        }
        /// <summary>
        /// With no context, everything is allowed. Example: VSVersions "15;16" admits
        /// VSVersionParameter "16" by plain substring test. A per-configuration parameter, when
        /// present, must equal exactly "1", so "0" or "true" disables it.
        /// </summary>
        protected bool IsConfigurationEnabledToInstall(VSConfiguration cfg) {
            if(Context == null) {
                return true;
            }
            string parVSVersions = Context.Parameters["VSVersions"];
            if(parVSVersions != null) {
                LogMessage("VSVersions:{0}", parVSVersions);
                if(!parVSVersions.Contains(cfg.VSVersionParameter)) {
                    LogMessage("Configuration {0} doesn't supported", cfg.VSVersionParameter);
                    return false;
                }
            }
            var parVSVersion = Context.Parameters[cfg.ParameterName];
            if(parVSVersion != null && parVSVersion != "1") {
                LogMessage("Configuration disabled by parameter");
                return false;
            }

            return true;
        }
        /// <summary>
        /// The default filters and hooks accept everything and do nothing.
        /// </summary>
        protected virtual bool ShouldInstallConfiguration(VSConfiguration configuration) { return true; }
        protected virtual bool ShouldUninstallConfiguration(VSConfiguration configuration) { return true; }
        protected virtual bool ShouldRollbackConfiguration(VSConfiguration configuration) { return true; }
        protected virtual void BeforeInstallFeature(VSConfiguration configuration) { }
        protected virtual void AfterInstallFeature(VSConfiguration configuration) { }
        protected virtual void BeforeUninstallFeature(VSConfiguration configuration) { }
        protected virtual void AfterUninstallFeature(VSConfiguration configuration) { }
        protected virtual void BeforeRollbackFeature(VSConfiguration configuration) { }
        protected virtual void AfterRollbackFeature(VSConfiguration configuration) { }
        /// <summary>
        /// Does nothing without a Context. A line is a timestamp, the concrete type name and the
        /// message, separated by tabs. If formatting fails, the raw message and arguments are
        /// written one per line.
        /// </summary>
        protected void LogMessage(string message, params string[] args) {
            try {
                if(Context != null) {
                    message = string.Format(message, args);
                    string fileMessage = string.Format("{0}\t{1}\t{2}", DateTime.Now.ToString("yyyy.MM.dd HH.mm.ss"), this.GetType().Name, message);
                    Context.LogMessage(fileMessage);
                }
            }
            catch(Exception e) {
                LogException(e);
                Context.LogMessage(message);
                if(args != null)
                    foreach(var item in args)
                        Context.LogMessage(item);
            }
        }
        /// <summary>
        /// Logs the full text, message, source and stack trace, then recurses into inner exceptions
        /// until one is null.
        /// </summary>
        protected void LogException(Exception e) {
            if(e == null)
                return;
            LogMessage("Exception:");
            LogMessage(e.ToString());
            LogMessage("Message:");
            LogMessage(e.Message);
            LogMessage("Source:");
            LogMessage(e.Source);
            LogMessage("StackTrace:");
            LogMessage(e.StackTrace);
            LogException(e.InnerException);
        }
        /// <summary>
        /// The &gt; and &lt; markers with the caller's name bracket each method's log lines.
        /// </summary>
        protected void LogEntry() {
            LogMessage(">\t" + GetProcName());
        }
        protected void LogExit() {
            LogMessage("<\t" + GetProcName());
        }

        /// <summary>
        /// An exception from InternalInstall skips LogExit and reaches the host.
        /// </summary>
        public override void Install(IDictionary stateSaver) {
            LogEntry();
            base.Install(stateSaver);
            InternalInstall(stateSaver);
            LogExit();
        }
        /// <summary>
        /// The flag is set before any rollback work, so hooks can check IsRollback.
        /// </summary>
        public override void Rollback(IDictionary savedState) {
            LogEntry();
            this.isRollback = true;
            base.Rollback(savedState);
            InternalRollback(savedState);
            LogExit();
        }
        public override void Uninstall(IDictionary savedState) {
            LogEntry();
            base.Uninstall(savedState);
            InternalUninstall(savedState);
            LogExit();
        }
        protected bool IsRollback { get { return this.isRollback; } }
        internal virtual string LogFileName {
            get {
                return "Installer.log";
            }
        }

        /// <summary>
        /// Returns the list AddConfiguration fills, not a copy.
        /// </summary>
        internal IEnumerable<VSConfiguration> Configurations {
            get {
                return configurations;
            }
        }
    }
}
