// Stand-in for the Visual Studio Setup Configuration COM class (CLSID
// 177F0C4A-1CD3-4DE7-A32C-71DBBB9FA36D), which belongs to Visual Studio's own installer and needs
// COM. The build compiles this file in its place off Windows. It lists the editions recorded in the
// registry under HKLM\Software\Microsoft\VisualStudio\Setup\Instances\<instance id>, each with the
// string values InstallationName, InstallationPath, InstallationVersion, DisplayName and
// Description. Only the members that VSInstance calls do work.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Win32;

namespace DevExpress.Package.Installer {
    class SetupConfigurationClass : ISetupConfiguration2 {
        const string InstancesKey = @"Software\Microsoft\VisualStudio\Setup\Instances";

        public void Empty1() { throw new NotSupportedException(); }
        public void Empty2() { throw new NotSupportedException(); }
        public void Empty3() { throw new NotSupportedException(); }

        public IEnumSetupInstances EnumAllInstances() {
            var instances = new List<ISetupInstance>();
            using(RegistryKey instancesKey = Registry.LocalMachine.OpenSubKey(InstancesKey)) {
                if(instancesKey != null)
                    foreach(string id in instancesKey.GetSubKeyNames())
                        using(RegistryKey instanceKey = instancesKey.OpenSubKey(id))
                            instances.Add(new SetupInstance(id, instanceKey));
            }
            return new EnumSetupInstances(instances);
        }
    }

    class EnumSetupInstances : IEnumSetupInstances {
        readonly List<ISetupInstance> instances;
        int position;

        public EnumSetupInstances(List<ISetupInstance> instances) {
            this.instances = instances;
        }

        public void Next(int celt, ISetupInstance[] rgelt, out int pceltFetched) {
            pceltFetched = 0;
            while(pceltFetched < celt && position < instances.Count)
                rgelt[pceltFetched++] = instances[position++];
        }
        public void Skip(int celt) { throw new NotSupportedException(); }
        public void Reset() { throw new NotSupportedException(); }
        public IEnumSetupInstances Clone() { throw new NotSupportedException(); }
    }

    class SetupInstance : ISetupInstance {
        readonly string id, name, path, version, displayName, description;

        public SetupInstance(string id, RegistryKey key) {
            this.id = id;
            name = key.GetValue("InstallationName") as string;
            path = key.GetValue("InstallationPath") as string;
            version = key.GetValue("InstallationVersion") as string;
            displayName = key.GetValue("DisplayName") as string;
            description = key.GetValue("Description") as string;
        }

        public string GetInstanceId() { return id; }
        public FILETIME GetInstallDate() { throw new NotSupportedException(); }
        public string GetInstallationName() { return name; }
        public string GetInstallationPath() { return path; }
        public string GetInstallationVersion() { return version; }
        public string GetDisplayName(int lcid = 0) { return displayName; }
        public string GetDescription(int lcid = 0) { return description; }
    }
}
