/*
 * Declares the Visual Studio setup configuration COM class by its CLSID, so creating it makes the
 * runtime create the COM object and route calls through ISetupConfiguration2.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DevExpress.Package.Installer {
    /// <summary>
    /// The Visual Studio Setup Configuration COM class, which lists the installed editions of
    /// Visual Studio 2017 and later.
    /// </summary>
    [ComImport]
    [Guid("177F0C4A-1CD3-4DE7-A32C-71DBBB9FA36D")]
    [ClassInterface(ClassInterfaceType.None)]
    class SetupConfigurationClass : ISetupConfiguration2 {
        /// <summary>
        /// These extern members have no managed body; InternalCall with the Runtime code type
        /// leaves them to COM interop.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Empty1();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Empty2();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Empty3();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IEnumSetupInstances EnumAllInstances();
    }
}
