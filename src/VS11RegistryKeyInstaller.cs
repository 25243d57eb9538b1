/*
 * Found by the install host through RunInstaller; adds IdeVersion 11.0, then IdeExpVersion, whose
 * value names IdeVersion, and uses VSConfiguration110.
 */
using System.ComponentModel;

namespace DevExpress.Package.Installer {
    [RunInstaller(true)]
    public class VS11RegistryKeyInstaller : VSRegistryKeyInstaller {
        protected override void AddProperties() {
            base.AddProperties();
            AddProperty("IdeVersion", "11.0");
            AddProperty("IdeExpVersion", "[IdeVersion]Exp");
        }
        protected override VSConfiguration Configuration { get { return new VSConfiguration110(); } }
    }
}
