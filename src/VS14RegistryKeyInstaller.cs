/*
 * Found by the install host through RunInstaller; adds IdeVersion 14.0, then IdeExpVersion, whose
 * value names IdeVersion, and uses VSConfiguration140.
 */
using System.ComponentModel;

namespace DevExpress.Package.Installer {
    [RunInstaller(true)]
    public class VS14RegistryKeyInstaller : VSRegistryKeyInstaller {
        protected override void AddProperties() {
            base.AddProperties();
            AddProperty("IdeVersion", "14.0");
            AddProperty("IdeExpVersion", "[IdeVersion]Exp");
        }
        protected override VSConfiguration Configuration { get { return new VSConfiguration140(); } }
    }
}
