/*
 * Picks the first installed Visual Studio from a list of registry-based configurations and copies
 * its identifiers, so one object stands for whichever version is found.
 */
namespace DevExpress.Package.Installer {
    using System;

    public class VSConfigurationCommon : VSRegistryConfiguration {
        #region Fields
        /// <summary>
        /// All fields stay empty strings, and the version stays 0.0, when no listed configuration
        /// is installed.
        /// </summary>
        string
            _DTEProgID = string.Empty,
            _ParameterName = string.Empty,
            _VersionString = string.Empty,
            _WizardAppIDString = string.Empty,
            _VisualStudioEnvironmentVar = string.Empty,
            _VSVersionParameter = string.Empty;
        Version _VSVersion = new Version();
        #endregion
        /// <summary>
        /// Configurations are tried from 8.0 up to 14.0, so the oldest installed version wins.
        /// </summary>
        public VSConfigurationCommon()
            : this(new VSConfiguration80(), new VSConfiguration90(), new VSConfiguration100(), new VSConfiguration110(), new VSConfiguration120(), new VSConfiguration140()) { }
        /// <summary>
        /// Entries that are not VSRegistryConfiguration are skipped. Values are copied once here,
        /// while inherited members such as RegistryKey, IsInstalled and InstallDir are computed
        /// later from the copied version text, DTEProgID and environment variable name.
        /// </summary>
        public VSConfigurationCommon(params VSConfiguration[] configs) {
            foreach(VSConfiguration config in configs) {
                VSRegistryConfiguration vs = config as VSRegistryConfiguration;
                if(vs != null && vs.IsInstalled) {
                    _ParameterName = vs.ParameterName;
                    _VersionString = vs.VersionString;
                    _WizardAppIDString = vs.WizardAppIDString;
                    _DTEProgID = vs.DTEProgID;
                    _VisualStudioEnvironmentVar = vs.VisualStudioEnvironmentVar;
                    _VSVersionParameter = vs.VSVersionParameter;
                    _VSVersion = vs.Version;
                    return;
                }
            }
        }
        public override string ParameterName {
            get { return _ParameterName; }
        }
        public override string VSVersionParameter {
            get { return _VSVersionParameter; }
        }
        public override string VersionString {
            get { return _VersionString; }
        }
        public override string WizardAppIDString {
            get { return _WizardAppIDString; }
        }
        public override string DTEProgID {
            get { return _DTEProgID; }
        }
        public override Version Version { get { return _VSVersion; } }
        public override string VisualStudioEnvironmentVar {
            get { return _VisualStudioEnvironmentVar; }
        }
    }
}
