/*
 * COM interop declaration of an enumerator over setup instances, as returned by
 * ISetupConfiguration2.EnumAllInstances.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DevExpress.Package.Installer {
    [ComImport]
    [Guid("6380BCFF-41D3-4B2E-8B2E-BF8A6810C848")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IEnumSetupInstances {
        /// <summary>
        /// Fills rgelt with up to celt instances and reports the number actually fetched in
        /// pceltFetched.
        /// </summary>
        void Next([In, MarshalAs(UnmanagedType.U4)] Int32 celt, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface)] ISetupInstance[] rgelt, [Out, MarshalAs(UnmanagedType.U4)] out Int32 pceltFetched);
            void Skip([In, MarshalAs(UnmanagedType.U4)] Int32 celt);
        void Reset();
        [return: MarshalAs(UnmanagedType.Interface)]
        IEnumSetupInstances Clone();
    }
}
