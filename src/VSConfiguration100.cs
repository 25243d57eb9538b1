/*
 * Fixed identifiers for Visual Studio 10.0. The base class builds
 * Software\Microsoft\VisualStudio\10.0 from VersionString. It treats this version as installed
 * when a VisualStudio.DTE.10.0 key exists under HKEY_CLASSES_ROOT, and falls back to
 * VS100COMNTOOLS for InstallDir.
 */
namespace DevExpress.Package.Installer {
    using System;
    using Microsoft.Win32;

    public class VSConfiguration100 : VSRegistryConfiguration {
        public override string ParameterName {
            get { return "VS2010"; }
        }

        public override string VSVersionParameter {
            get { return "VS100"; }
        }

        public override string VersionString {
            get { return "10.0"; }
        }

        public override string WizardAppIDString {
            get { return "VsWizard.VsWizardEngine.10.0"; }
        }

        public override string DTEProgID {
            get { return "VisualStudio.DTE.10.0"; }
        }

        public override string VisualStudioEnvironmentVar {
            get { return "VS100COMNTOOLS"; }
        }

        public override System.Version Version { get { return new Version(10, 0, 0, 0); } }
    }
}
