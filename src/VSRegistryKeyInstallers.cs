/*
 * Defines the shared installer base for the menu package and its IDE 9.0 subclass. The base
 * constructor registers the subclass's Configuration, fills installer properties through the
 * virtual AddProperties chain and loads one registry-keys document from an embedded XML resource.
 * Paths point to a DevExpress\DXMenu folder under Common Program Files. The install and uninstall
 * overrides wrap the base calls with logging that catches exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Collections;

namespace DevExpress.Package.Installer {
    [RunInstaller(true)]
    public class VS9RegistryKeyInstaller: VSRegistryKeyInstaller
    {

        protected override void AddProperties()
        {
            base.AddProperties();

            // Added after the base properties, so CodeBase, PackageFolder and the shared package
            // properties are already set.
            AddProperty("IdeVersion", "9.0");
            AddProperty("IdeExpVersion", "[IdeVersion]Exp");

        }
        protected override VSConfiguration Configuration
        {
            get { return new VSConfiguration90(); }
        }

        protected override void InternalInstall(IDictionary stateSaver)
        {
            LogEntry();

            try
            {
                // The loop variable is unused; UnInstallRegistryDocuments runs once per
                // configuration.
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

		/// <summary>
		/// An empty override, so uninstalling through this entry point changes nothing.
		/// </summary>
		public override void Uninstall(System.Collections.IDictionary savedState)
        {
        }

    }

    public abstract class VSRegistryKeyInstaller : BaseRegistryKeysInstaller
    {

        /// <summary>
        /// Embedded resource holding the registry-keys XML that the constructor deserializes.
        /// </summary>
        private const string STR_RegistryDocumentResourceName = "DevExpress.Package.Installer.RegistryKeys.RegistryKeys.xml";
        private const string PackageDllName = "DevExpress.Menu.Package.dll";

        protected List<RegistryKeysDocument> _RegistryKeyDocumentsList;
        
        #region Abstract methods
        protected abstract VSConfiguration Configuration { get; }
        #endregion
        
        /// <summary>
        /// Parameterless construction always preinitializes the properties and the registry
        /// document list.
        /// </summary>
        public VSRegistryKeyInstaller() : this(true) { }

        /// <summary>
        /// Returned by both AssemblyFileNames and GetInstalledAssemblyFileNames as the same array
        /// instance, so a change to it affects both.
        /// </summary>
        string[] installedAssemblies = new string[] { "DevExpress.Menu.Package.dll",
            "DevExpress.Notifications.dll", 
            "DevExpress.Notifications.Client.dll",
            "DevExpress.Notifications.Client2015.dll",
            "DevExpress.Notifications.Client2017.dll",
            "DevExpress.About.exe"
        };

        protected VSRegistryKeyInstaller(bool preInit)
        {
            // Configuration is virtual and read during base construction, so subclass overrides
            // must not depend on their own constructor having run; the overrides shown here just
            // return a new object.
            AddConfiguration(Configuration);
            // With preInit false, no properties are added and _RegistryKeyDocumentsList stays
            // null, so RegistryKeysDocuments would throw until a subclass assigns it.
            if (preInit)
            {
                AddProperties();

                _RegistryKeyDocumentsList = new List<RegistryKeysDocument>();

                string resourceString = ResourceUtils.GetResourceFileAsString(STR_RegistryDocumentResourceName);
                RegistryKeysDocument registryKeysDocument = RegistryKeysDocument.DeserializeString(resourceString);
                _RegistryKeyDocumentsList.Add(registryKeysDocument);
            }
        }
        
        protected virtual void AddProperties()
        {
            // Example: with Common Program Files at C:\Program Files\Common Files, CodeBase
            // becomes C:\Program Files\Common Files\DevExpress\DXMenu\DevExpress.Menu.Package.dll.
            AddProperty("CodeBase", Path.Combine(DestinationFolderPath, PackageDllName));
            AddProperty("PackageFolder", DestinationFolderPath);

            // Shared package properties are added last, after CodeBase and PackageFolder.
            foreach(var property in DevExpress.Package.Installer.PackageProperties.Properties)
            {
                AddProperty(property.Key, property.Value);
            }
        }

        internal override RegistryKeysDocument[] RegistryKeysDocuments
        {
            // Returns a new array on each read, so callers cannot alter the stored list.
            get { return _RegistryKeyDocumentsList.ToArray(); }
        }
        
        public string[] GetInstalledAssemblyFileNames()
        {
            return installedAssemblies;
        }

        protected override string[] AssemblyFileNames
        {
            get { return installedAssemblies; }
        }

        protected override string RegistryProductName
        {
            get { return "DXMenu"; }
        }

        protected override string InstallationFolderName
        {
            get { return @"DevExpress\DXMenu\"; }
        }

        protected override bool EnableCompatibilityWithVersion_10_1_Or_10_2
        {
            get { return true; }
        }

        protected override string DestinationFolderPath
        {
            get
            {
                // Computed on every read rather than cached.
                string commonProgramFilesDir = 
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);

                return Path.Combine(commonProgramFilesDir, InstallationFolderName);
            }
        }
        protected override string MainAssemblyPartialName
        {
            get { return "DevExpress.Menu.Package"; }
        }

        protected override void InstallCore(VSConfiguration cfg, IDictionary stateSaver)
        {

            LogEntry();
            LogMessage(this.GetType().Name);
            try
            {
                LogMessage("Calling base InstallCore");
                // Any exception from the base install is logged and not rethrown, so installation
                // continues.
                base.InstallCore(cfg, stateSaver);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            finally
            {
                LogExit();
            }

        }

        protected override void Uninstall(VSConfiguration cfg, IDictionary stateSaver)
        {

            LogEntry();
            LogMessage(this.GetType().Name);
            
            try
            {
                LogMessage("Calling base Uninstall");
                // As in InstallCore, a failure is logged and not rethrown.
                base.Uninstall(cfg, stateSaver);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            finally
            {
                LogExit();
            }
        }

    }
}
