/*
 * The public Install and Uninstall log entry and exit around all their work. A refusal logs
 * FeatureName and returns without calling the base class. InternalInstall, InternalUninstall and
 * InternalRollback walk Configurations. Install skips configurations that are not enabled and
 * calls RegisterInstaller with InstallerAssemblyLocation after the loop; uninstall unregisters
 * before touching any configuration. Each of the three catches and logs its exception, so a
 * throwing configuration ends the loop and the error does not reach the caller. The
 * per-configuration virtuals forward to the base class's feature methods.
 */
namespace DevExpress.Package.Installer {
    using System;
    using System.Collections;

    /// <summary>
    /// Gates install and uninstall with CanInstall and CanUnInstall, and runs each installed
    /// configuration through InstallCore, Uninstall and Rollback, which subclasses extend.
    /// </summary>
    public abstract class BasePackageInstaller : VSExtensionManagerInstallerBase {
        protected abstract string FeatureName { get; }

        protected virtual bool CanInstall() { return true; }
        protected virtual bool CanUnInstall() { return true; }

        /// <summary>
        /// Null both when no properties are loaded and when the name is not held.
        /// </summary>
        protected string GetPropertyValue(string name) {
            if(Properties == null || !Properties.ContainsProperty(name))
                return null;
            return Properties[name].Value;
        }

        /// <summary>
        /// The context's parameters are added first, so that CanInstall sees them.
        /// </summary>
        public override void Install(IDictionary stateSaver) {
            // The finally block logs the exit on the early return and on an exception alike.
            LogEntry();
            try {
                AddContextProperties();
                // CanInstall returns true unless overridden; on false the base install is not
                // called.
                if(!CanInstall()) {
                    LogMessage("{0} can't be installed, skipping", FeatureName);
                    return;
                }
                base.Install(stateSaver);
            } finally {
                LogExit();
            }
        }
        public override void Uninstall(IDictionary savedState) {
            LogEntry();
            try {
                AddContextProperties();
                if(!CanUnInstall()) {
                    LogMessage("{0} can't be uninstalled, skipping", FeatureName);
                    return;
                }
                base.Uninstall(savedState);
            } finally {
                LogExit();
            }
        }
        protected override void InternalInstall(IDictionary stateSaver) {
            LogEntry();
            try {
                foreach(VSConfiguration cfg in Configurations) {
                    LogMessage("currentConfiguration=" + cfg.VersionString);
                    if(!IsConfigurationEnabledToInstall(cfg)) {
                        LogMessage("Configuration disabled to install");
                        continue;
                    }
                    InstallCore(cfg, stateSaver);
                }
                // Runs only after every configuration was handled; an exception from InstallCore
                // jumps to the catch and skips it.
                RegisterInstaller(InstallerAssemblyLocation);
            } catch(Exception e) {
                LogException(e);
            } finally {
                LogExit();
            }
        }
        protected override void InternalUninstall(IDictionary savedState) {
            LogEntry();
            try {
                UnRegisterInstaller();
                // Every configuration is visited here; the enabled check applies only to
                // installing.
                foreach(VSConfiguration cfg in Configurations) {
                    LogMessage("currentConfiguration=" + cfg.VersionString);
                    // Three arguments select the per-configuration overload below, not the public
                    // Uninstall.
                    Uninstall(cfg, savedState);
                }
            } catch(Exception e) {
                LogException(e);
            } finally {
                LogExit();
            }
        }
        protected override void InternalRollback(IDictionary savedState) {
            LogEntry();
            try {
                foreach(VSConfiguration cfg in Configurations) {
                    LogMessage("currentConfiguration=" + cfg.VersionString);
                    Rollback(cfg, savedState);
                }
            } catch(Exception e) {
                LogException(e);
            } finally {
                LogExit();
            }
        }
        protected virtual void InstallCore(VSConfiguration cfg, IDictionary stateSaver) {
            InstallFeature(cfg, stateSaver);
        }
        protected virtual void UninstallCore(VSConfiguration cfg, IDictionary stateSaver) {
            UninstallFeature(cfg, stateSaver);
        }
        /// <summary>
        /// Uninstall forwards to UninstallCore, so a subclass can override either level.
        /// </summary>
        protected virtual void Uninstall(VSConfiguration cfg, IDictionary stateSaver) {
            UninstallCore(cfg, stateSaver);
        }
        protected virtual void Rollback(VSConfiguration cfg, IDictionary stateSaver) {
            RollbackFeature(cfg, stateSaver);
        }
    }
}
