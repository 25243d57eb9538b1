/*
 * COM interop declaration used to enumerate all setup instances.
 */
using System;
using System.Runtime.InteropServices;

namespace DevExpress.Package.Installer {
    [ComImport]
    [Guid("26AAB78C-4A60-49D6-AF3B-3C35BC93365D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ISetupConfiguration2
    {
/// <summary>
/// These three placeholders fill the first vtable slots, so EnumAllInstances binds to the fourth.
/// </summary>
void Empty1();
void Empty2();
void Empty3();
        [return: MarshalAs(UnmanagedType.Interface)]
        IEnumSetupInstances EnumAllInstances();
    }
}
