/*
 * Fixed identifiers for Visual Studio 12.0. The base class builds
 * Software\Microsoft\VisualStudio\12.0 from VersionString. It treats this version as installed
 * when a VisualStudio.DTE.12.0 key exists under HKEY_CLASSES_ROOT, and falls back to
 * VS120COMNTOOLS for InstallDir.
 */
namespace DevExpress.Package.Installer {
    using System;
    using Microsoft.Win32;

    public class VSConfiguration120 : VSRegistryConfiguration {
        public override string ParameterName {
            get { return "VS2013"; }
        }

        public override string VSVersionParameter {
            get { return "VS120"; }
        }

        public override string VersionString {
            get { return "12.0"; }
        }

        public override string WizardAppIDString {
            get { return "VsWizard.VsWizardEngine.12.0"; }
        }

        public override string DTEProgID {
            get { return "VisualStudio.DTE.12.0"; }
        }

        public override string VisualStudioEnvironmentVar {
            get { return "VS120COMNTOOLS"; }
        }

        public override System.Version Version { get { return new Version(12, 0, 0, 0); } }
    }
}
