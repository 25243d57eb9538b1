/*
 * Abstract description of one Visual Studio installation: its identifying names, its version as
 * text and as a number, its install state and its install folder.
 */
namespace DevExpress.Package.Installer {
    using System;

    public abstract class VSConfiguration {
        public abstract string ParameterName { get; }
        public abstract string VSVersionParameter { get; }
        public abstract string VersionString { get; }
        public abstract bool IsInstalled { get; }
        public abstract string InstallDir { get; }
        public abstract Version Version { get; }
    }
}
