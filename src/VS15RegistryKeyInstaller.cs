using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.ComponentModel;
using System.IO;

namespace DevExpress.Package.Installer
{
    public abstract class VSExtensionManagerInstallerV3 : VSExtensionManagerInstaller
    {
        protected abstract string Package { get; }

        /// <summary>
        /// Allows uninstall only when no other installer entry remains in the registry.
        /// InternalUninstall has already removed this installer's own entry, so only others count.
        /// An escaping exception is logged and gives false, which keeps the files.
        /// </summary>
        protected override bool ShouldUninstallConfiguration(VSConfiguration configuration)
        {
            LogEntry();
            LogMessage(GetType().Name);
            try
            {
                return !IsAnotherInstallersRegistered();
            }
            catch (Exception e)
            {
                LogException(e);
            }
            finally
            {
                LogExit();
            }
            return false;
        }

        protected override string PKGNamespace { get { return "DevExpress.Package.Installer"; } }

        protected override Version GetVersion()
        {
            return new Version(2, 0, 0, 0);
        }

        /// <summary>
        /// Example: InstallDir X gives X\Common7\IDE\Extensions plus the fixed two-level subfolder.
        /// A null configuration gives the subfolder alone, because GetExtensionPath returns an
        /// empty string.
        /// </summary>
        protected override string GetInstallDirectory(VSConfiguration configuration)
        {
            string extensionPath = GetExtensionPath(configuration);
            return Path.Combine(extensionPath, @"DevExpress\Menu");
        }
    }

    public abstract class VS15RegistryKeyInstallerBase : VSExtensionManagerInstallerV3
    {
        IPackageDescriptor packageDescriptor;
        protected abstract IPackageDescriptor CreatePackageDescriptor(InstallContext context);

        /// <summary>
        /// Each instance the predicate accepts goes through AddConfiguration, which keeps only
        /// installed ones. A failure during enumeration is logged and leaves whatever was added so
        /// far, possibly nothing to install.
        /// </summary>
        protected VS15RegistryKeyInstallerBase(Predicate<Version> acceptVsInstance): base()
        {
            try
            {
                var instances = VSInstanceConfiguration.GetLocalConfigurations(acceptVsInstance);
                Array.ForEach(instances, x => AddConfiguration(x));

            }
            catch (Exception e)
            {
                LogException(e);
            }
        }

        protected override string Package
        {
            get { return PackageDescriptor.PackageName; }
        }

        protected override IEnumerable<string> PackageAssemblies
        {
            get { return  PackageDescriptor.PackageAssemblies; }
        }

        protected override Dictionary<string, string> ResourcesDictionary
        {
            get { return PackageDescriptor.ResourcesDictionary; }
        }

        /// <summary>
        /// Built on first access and cached, so the Context at that moment decides the descriptor
        /// for the whole run. With a null Context, CreatePackageDescriptor takes its fallback
        /// choice.
        /// </summary>
        IPackageDescriptor PackageDescriptor
        {
            get
            {
                if (this.packageDescriptor == null)
                {
                    this.LogContext(Context);

                    this.packageDescriptor = CreatePackageDescriptor(this.Context);
                }
                return this.packageDescriptor;
            }
        }

        /// <summary>
        /// Only writes log lines; an empty Version is reported the same as a missing one.
        /// </summary>
        void LogContext(InstallContext context)
        {
            if (context == null)
            {
                this.LogMessage("SupportAsyncLoadPackage warning: Context is null");
                return;
            }
            var version = context.Parameters["Version"];
            if (string.IsNullOrEmpty(version))
            {
                this.LogMessage("SupportAsyncLoadPackage warning: Version is null");
                return;
            }
            this.LogMessage("SupportAsyncLoadPackage information: Version({0})", version);
        }
    }

    [RunInstaller(true)]
    public class VS15RegistryKeyInstaller : VS15RegistryKeyInstallerBase
    {
        /// <summary>
        /// Accepts instances with major version 15 or lower and always uses the default descriptor.
        /// </summary>
        public VS15RegistryKeyInstaller(): base(x => x.Major <= 15) { }

        protected override IPackageDescriptor CreatePackageDescriptor(InstallContext context)
        {
            return new DefaultPackageDescriptor(PKGNamespace);
        }
    }

    [RunInstaller(true)]
    public class VS16RegistryKeyInstaller : VS15RegistryKeyInstallerBase
    {
        Version version181 = new Version(18, 1);

        public VS16RegistryKeyInstaller() : base(x => x.Major == 16) { }

        /// <summary>
        /// Example: a Version of "18.1" or "19.0.2" selects the async descriptor. "18.0.5", a
        /// missing value or an unparseable one selects the default descriptor.
        /// </summary>
        protected override IPackageDescriptor CreatePackageDescriptor(InstallContext context)
        {
            var installVersion = InstallContextHelper.GetInstallVersion(context);
            if ((installVersion != null) && (installVersion >= version181))
                return new AsyncPackageDescriptor(PKGNamespace);
            else
                return new DefaultPackageDescriptor(PKGNamespace);
        }
    }

    [RunInstaller(true)]
    public class VS17RegistryKeyInstaller : VS15RegistryKeyInstallerBase
    {
        Version version212 = new Version(21, 2);

        /// <summary>
        /// Accepts every instance with major version 17 or higher.
        /// </summary>
        public VS17RegistryKeyInstaller() : base(x => x.Major >= 17) { }

        /// <summary>
        /// Example: "21.2" or "22.1" selects AsyncPackageX64Descriptor. "21.1.5", a missing value
        /// or an unparseable one selects AsyncPackageDescriptor.
        /// </summary>
        protected override IPackageDescriptor CreatePackageDescriptor(InstallContext context)
        {
            var installVersion = InstallContextHelper.GetInstallVersion(context);
            if ((installVersion != null) && (installVersion >= version212))
                return new AsyncPackageX64Descriptor(PKGNamespace);
            else
                return new AsyncPackageDescriptor(PKGNamespace);
        }
    }

    static class InstallContextHelper
    {
        /// <summary>
        /// Returns null for a null context, a missing or empty Version, or text Version.Parse
        /// rejects. For example, "18" alone fails because at least major and minor are required,
        /// and the exception is swallowed.
        /// </summary>
        public static Version GetInstallVersion(InstallContext context)
        {
            if (context == null) return null;
            var version = context.Parameters["Version"];
            if (!string.IsNullOrEmpty(version))
            {
                try
                {
                    return Version.Parse(version);
                }
                catch { }
            }
            return null;
        }
    }

    /// <summary>
    /// Stores the package name and resource namespace; the file list and resource map come from the
    /// subclass factories when the interface members are first read.
    /// </summary>
    public abstract class PackageDescriptorBase : IPackageDescriptor
    {
        readonly string packageName;
        readonly string @namespace;

        string[] packageAssemblies;
        Dictionary<string, string> resourcesDictionary;

        protected abstract string[] CreatePackageAssemblies();

        protected abstract Dictionary<string, string> CreateResourcesDictionary();

        public PackageDescriptorBase(string packageName, string @namespace)
        {
            this.packageName = packageName;
            this.@namespace = @namespace;
        }

        public string PackageName
        {
            get { return this.packageName; }
        }

        public string Namespace
        {
            get { return this.@namespace; }
        }

        string IPackageDescriptor.PackageName
        {
            get { return this.packageName; }
        }

        string[] IPackageDescriptor.PackageAssemblies
        {
            // Caches the factory result; the factory runs again only while it returns null.
            get { return (this.packageAssemblies ?? (this.packageAssemblies = this.CreatePackageAssemblies())); }
        }

        Dictionary<string, string> IPackageDescriptor.ResourcesDictionary
        {
            get { return (this.resourcesDictionary ?? (this.resourcesDictionary = this.CreateResourcesDictionary())); }
        }
    }

    public sealed class DefaultPackageDescriptor : PackageDescriptorBase
    {
        public DefaultPackageDescriptor(string @namespace) : base(PackageProperties.PackageDllName, @namespace) { }

        /// <summary>
        /// Files looked up beside the installer assembly; PrepareAssemblies hashes and copies each
        /// one found and skips the rest.
        /// </summary>
        protected override string[] CreatePackageAssemblies()
        {
            return new string[]
            {
                "DevExpress.Menu.Package.dll",
                "DevExpress.Notifications.dll",
                "DevExpress.Notifications.Client.dll",
                "DevExpress.Notifications.Client2015.dll",
                "DevExpress.Notifications.Client2017.dll",
                "DevExpress.About.exe",
            };
        }

        /// <summary>
        /// Keys are embedded resource names built from the namespace, and values are the output
        /// file names. Example: with namespace N, resource N.ExtensionManagerV3.MenuPackage.json is
        /// saved as manifest.json after placeholder substitution.
        /// </summary>
        protected override Dictionary<string, string> CreateResourcesDictionary()
        {
            return new Dictionary<string, string> {
                    {Namespace + ".ExtensionManagerV3.MenuPackage.pkgdef", "DevExpress.MenuPackage.Package.pkgdef"},
                    {Namespace + ".ExtensionManagerV3.MenuPackage.vsixmanifest", "extension.vsixmanifest"},
                    {Namespace + ".ExtensionManagerV3.MenuPackage.json", "manifest.json"},
                };
        }
    }
}
