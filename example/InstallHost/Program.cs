/*
 * Runs installer classes from an assembly the way InstallUtil does. The last argument is the
 * assembly path, and the arguments before it are options with leading slashes and dashes trimmed;
 * u or uninstall among them picks uninstalling. Every installer gets its own context from the
 * other options. Installing calls Install on each installer in order, each with a state dictionary
 * of its own, then Commit on all of them. A failed Install rolls back the installers already
 * started, in reverse order. Any exception ends in one error line naming the step, and exit code
 * 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;

namespace InstallHost {
    /// <summary>
    /// An InstallUtil-style host: mono InstallHost.exe [/u] [/name=value ...] path/to/installers.dll
    /// creates each [RunInstaller(true)] installer of the assembly, gives it a context built from
    /// the parameters, and calls Install then Commit (Rollback after a failure), or Uninstall.
    /// </summary>
    public static class Program {
        public static int Main(string[] args) {
            if(args.Length == 0) {
                Console.Error.WriteLine("usage: InstallHost.exe [/u] [/name=value ...] path/to/installers.dll");
                return 1;
            }
            // With one argument the options are empty; "/VSVersions=VS100" becomes
            // "VSVersions=VS100" and "--u" becomes "u".
            string[] options = args.Take(args.Length - 1).Select(a => a.TrimStart('/', '-')).ToArray();
            bool uninstall = options.Any(o => o == "u" || o == "uninstall");
            options = options.Where(o => o != "u" && o != "uninstall").ToArray();
            // Updated before each call, so the error message names the installer and the action
            // that threw.
            string step = "loading " + args[args.Length - 1];
            try {
                List<Installer> installers = CreateInstallers(Assembly.LoadFrom(args[args.Length - 1]), options);
                if(uninstall) {
                    foreach(Installer installer in installers) {
                        step = "uninstalling " + installer.GetType().Name;
                        // No state is kept between runs, so uninstalling passes null.
                        installer.Uninstall(null);
                    }
                    return 0;
                }
                var installed = new List<Installer>();
                var states = new Dictionary<Installer, IDictionary>();
                try {
                    foreach(Installer installer in installers) {
                        step = "installing " + installer.GetType().Name;
                        // The state and the list entry are set up before Install, so an installer
                        // whose Install throws is rolled back too, with whatever it had saved.
                        states[installer] = new Hashtable();
                        installed.Add(installer);
                        installer.Install(states[installer]);
                    }
                } catch {
                    for(int i = installed.Count - 1; i >= 0; i--)
                        installed[i].Rollback(states[installed[i]]);
                    // Rethrowing reaches the outer catch, which prints the step of the failed
                    // installer and returns 1.
                    throw;
                }
                // Reached only when every Install returned, so each installer has its state here.
                foreach(Installer installer in installers) {
                    step = "committing " + installer.GetType().Name;
                    installer.Commit(states[installer]);
                }
                return 0;
            } catch(Exception e) {
                Console.Error.WriteLine("Failed while {0}: {1}", step, e);
                return 1;
            }
        }

        /// <summary>
        /// Mono's InstallContext lower-cases values, so each name=value is set again as typed, as
        /// .NET's InstallContext keeps it.
        /// </summary>
        public static InstallContext CreateContext(string[] options) {
            var context = new InstallContext(null, options);
            foreach(string option in options) {
                // The first '=' splits, so "a=b=c" sets a to "b=c"; an option without '=', or one
                // that starts with it, is not set again.
                int separator = option.IndexOf('=');
                if(separator > 0)
                    context.Parameters[option.Substring(0, separator)] = option.Substring(separator + 1);
            }
            return context;
        }

        public static List<Installer> CreateInstallers(Assembly assembly, string[] options) {
            var installers = new List<Installer>();
            // Only public types count. A type is skipped if it is abstract, is not an Installer,
            // or lacks RunInstaller(true). CreateInstance needs a public parameterless
            // constructor, and a failure there ends Main with exit code 1.
            foreach(Type type in assembly.GetExportedTypes()) {
                var runInstaller = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                if(type.IsAbstract || !typeof(Installer).IsAssignableFrom(type) || runInstaller == null || !runInstaller.RunInstaller)
                    continue;
                var installer = (Installer)Activator.CreateInstance(type);
                // A fresh context per installer keeps each installer's parameters apart.
                installer.Context = CreateContext(options);
                installers.Add(installer);
            }
            return installers;
        }
    }
}
