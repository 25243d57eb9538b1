/*
 * Fixed identifiers for Visual Studio 14.0. The base class builds
 * Software\Microsoft\VisualStudio\14.0 from VersionString. It treats this version as installed
 * when a VisualStudio.DTE.14.0 key exists under HKEY_CLASSES_ROOT, and falls back to
 * VS140COMNTOOLS for InstallDir.
 */
namespace DevExpress.Package.Installer {
    using System;
    using Microsoft.Win32;

    public class VSConfiguration140 : VSRegistryConfiguration {
        public override string ParameterName {
            get { return "VS2014"; }
        }

        public override string VSVersionParameter {
            get { return "VS140"; }
        }

        public override string VersionString {
            get { return "14.0"; }
        }

        public override string WizardAppIDString {
            get { return "VsWizard.VsWizardEngine.14.0"; }
        }

        public override string DTEProgID {
            get { return "VisualStudio.DTE.14.0"; }
        }

        public override string VisualStudioEnvironmentVar {
            get { return "VS140COMNTOOLS"; }
        }

        public override System.Version Version { get { return new Version(14, 0, 0, 0); } }
    }
}
