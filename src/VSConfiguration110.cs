/*
 * Fixed identifiers for Visual Studio 11.0. The base class builds
 * Software\Microsoft\VisualStudio\11.0 from VersionString. It treats this version as installed
 * when a VisualStudio.DTE.11.0 key exists under HKEY_CLASSES_ROOT, and falls back to
 * VS110COMNTOOLS for InstallDir.
 */
namespace DevExpress.Package.Installer {
    using System;
    using Microsoft.Win32;

    public class VSConfiguration110 : VSRegistryConfiguration {
        public override string ParameterName {
            get { return "VS2012"; }
        }

        public override string VSVersionParameter {
            get { return "VS110"; }
        }

        public override string VersionString {
            get { return "11.0"; }
        }

        public override string WizardAppIDString {
            get { return "VsWizard.VsWizardEngine.11.0"; }
        }

        public override string DTEProgID {
            get { return "VisualStudio.DTE.11.0"; }
        }

        public override string VisualStudioEnvironmentVar {
            get { return "VS110COMNTOOLS"; }
        }

        public override System.Version Version { get { return new Version(11, 0, 0, 0); } }
    }
}
