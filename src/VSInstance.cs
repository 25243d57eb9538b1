/*
 * Turns the setup configuration COM enumeration into a list of plain instance records.
 * GetInstances fetches one instance at a time into a one-element array and stops once Next reports
 * none fetched. Each record copies the descriptive strings, install path and version text.
 */
using System;
using System.Collections.Generic;

namespace DevExpress.Package.Installer {
    sealed class VSInstance {
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        /// <summary>
        /// Parses VersionString on each read; null or malformed text such as "16.x" gives 0.0
        /// instead of throwing.
        /// </summary>
        public Version Version {
            get {
                try {
                    return new Version(VersionString);
                } catch (Exception) {
                    return new Version(0, 0);
                }
            }
        }
        public string VersionString { get; set; }

        public static List<VSInstance> GetInstances() {
            var vsInstances = new List<VSInstance>();
            ISetupConfiguration2 setup = new SetupConfigurationClass();
            var instances = setup.EnumAllInstances();
            var readSetupInstances = new ISetupInstance[1];
            int fetched;
            // Next is called once before the loop and again at its end, so an empty enumeration
            // returns an empty list.
            instances.Next(1, readSetupInstances, out fetched);
            while(fetched > 0) {
                var inst = readSetupInstances[0];
                vsInstances.Add(new VSInstance() {
                    Description = inst.GetDescription(0),
                    DisplayName = inst.GetDisplayName(0),
                    Id = inst.GetInstanceId(),
                    Name = inst.GetInstallationName(),
                    Path = inst.GetInstallationPath(),
                    VersionString = inst.GetInstallationVersion()
                });
                instances.Next(1, readSetupInstances, out fetched);
            }
            return vsInstances;
        }
    }
}
