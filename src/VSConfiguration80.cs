/*
 * Fixed identifiers for Visual Studio 8.0. The base class builds
 * Software\Microsoft\VisualStudio\8.0 from VersionString and checks for a VisualStudio.DTE.8.0 key
 * under HKEY_CLASSES_ROOT. VisualStudioEnvironmentVar is empty, so InstallDir has no named
 * variable to fall back on.
 */
namespace DevExpress.Package.Installer {
    using System;
    using Microsoft.Win32;

    public class VSConfiguration80 : VSRegistryConfiguration {
        public override string ParameterName {
            get { return "VS2005"; }
        }

        public override string VSVersionParameter {
            get { return "VS80"; }
        }

        public override string VersionString {
            get { return "8.0"; }
        }

        public override string WizardAppIDString {
            get { return "VsWizard.VsWizardEngine.8.0"; }
        }

        public override string DTEProgID {
            get { return "VisualStudio.DTE.8.0"; }
        }

        public override string VisualStudioEnvironmentVar {
            get { return string.Empty; }
        }

        public override System.Version Version { get { return new Version(8, 0, 0, 0); } }
    }
}
