/*
 * Installer for the IDE 8.0 configuration. It runs only when the base allows it and the "version"
 * argument is at most 11.1.999 or cannot be parsed. Its install step calls
 * UnInstallRegistryDocuments for each configuration and logs any error, and its uninstall does
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;

namespace DevExpress.Package.Installer {
    [RunInstaller(true)]
    public class VS8RegistryKeyInstaller: VSRegistryKeyInstaller
    {

        bool CheckSetupVersion()
        {
            LogMessage("Checking vs8 support...");
            string version = GetPropertyValue("version");
            LogMessage("Version from arguments: {0}", version);
            Version testedVersion;
            try
            {
                testedVersion = new Version(version);
            }
            catch
            {
                LogMessage("Can't parse version argument...");
                // An unparsable version does not block installation; only a parsed version above
                // the limit does.
                return true;
            }
            if (testedVersion == null)
                return true;

            var maxSupportedVersion = new Version(11, 1, 999);
            LogMessage("Max supported version: {0}", maxSupportedVersion.ToString());
            // Example: "11.2" is greater than 11.1.999 and skips; "11.1" has build -1, compares
            // lower and proceeds.
            if (testedVersion > maxSupportedVersion)
            {
                LogMessage("Skipping vs8 registration...");
                return false;
            }
            return true;
        }


        protected override bool CanInstall()
        {
            // Short-circuit order means the version check and its logging run only if the base
            // allows installation.
            return base.CanInstall() && CheckSetupVersion();
        }

        protected override void AddProperties()
        {
            base.AddProperties();

            AddProperty("IdeVersion", "8.0");
            AddProperty("IdeExpVersion", "[IdeVersion]Exp");

        }

        protected override VSConfiguration Configuration
        {
            get { return new VSConfiguration80(); }
        }

        protected override void InternalInstall(IDictionary stateSaver)
        {
            LogEntry();

            try
            {
                // cfg is not passed on, so the same call repeats once per entry in Configurations.
                foreach (VSConfiguration cfg in Configurations)
                {
                    UnInstallRegistryDocuments();
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            LogExit();
        }

        public override void Uninstall(IDictionary savedState)
        {
        }
        
    }

}
