/*
 * COM interop declaration for one setup instance, as returned by IEnumSetupInstances, exposing its
 * id, install date, name, path, version and localized text.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DevExpress.Package.Installer {
    [ComImport]
    [Guid("B41463C3-8866-43B5-BC33-2B0676F7F42E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ISetupInstance
    {
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetInstanceId();
        /// <summary>
        /// The install date comes back as a Win32 FILETIME structure, not a DateTime.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Struct)]
        System.Runtime.InteropServices.ComTypes.FILETIME GetInstallDate();
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetInstallationName();
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetInstallationPath();
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetInstallationVersion();
        /// <summary>
        /// lcid picks the language of the returned text; 0 is passed when callers omit it.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetDisplayName([In, MarshalAs(UnmanagedType.U4)] Int32 lcid = 0);
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetDescription([In, MarshalAs(UnmanagedType.U4)] Int32 lcid = 0);
    }
}
