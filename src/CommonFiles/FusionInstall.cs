/*
 * Wraps the native Fusion assembly cache API to test whether an assembly is in the global assembly
 * cache and to remove one from it. Both helpers create a cache object through CreateAssemblyCache,
 * return early when that call fails, and then make one call through the IAssemblyCache COM
 * interface declared below.
 */
using System;
using System.Runtime.InteropServices;

namespace DevExpress.Package.Installer.CommonFiles {
    public class FusionInstall {
        [DllImport("Fusion.dll", EntryPoint = "CreateAssemblyCache", CharSet = CharSet.Auto)]
        internal static extern int CreateAssemblyCache(out IAssemblyCache ppAsmCache, uint dwReserved);

        internal static bool AssemblyExistsInCache(string assembly) {
            ASSEMBLY_INFO assemblyInfo = new ASSEMBLY_INFO();
            // QueryAssemblyInfo writes the assembly path into currentAssemblyPath, so a
            // 512-character null-filled string is supplied as the buffer, with cchBuf giving its
            // length.
            assemblyInfo.cchBuf = 512;
            assemblyInfo.currentAssemblyPath = new string('\0', assemblyInfo.cchBuf);

            IAssemblyCache assemblyCache = null;
            int hr = CreateAssemblyCache(out assemblyCache, 0);
            // A failed cache creation counts as not installed rather than throwing.
            if(hr != 0)
                return false;
            hr = assemblyCache.QueryAssemblyInfo(1, assembly, ref assemblyInfo);
            // Any nonzero HRESULT, including not found, yields false.
            return hr == 0;
        }

        internal static int RemoveAssemblyFromCache(string assembly) {
            IAssemblyCache assemblyCache = null;
            uint disposition;
            int hr = CreateAssemblyCache(out assemblyCache, 0);
            if(hr != 0)
                return hr;
            string fullName = string.Format("{0},processorArchitecture=msil", assembly);
            return assemblyCache.UninstallAssembly(0, fullName, IntPtr.Zero, out disposition);
        }

        internal struct ASSEMBLY_INFO {
            public int cbAssemblyInfo;
            public int assemblyFlags;
            public long assemblySizeInKB;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string currentAssemblyPath;
            public int cchBuf;
        }
    }

    /// <summary>
    /// Methods are declared in native vtable order, so their sequence must not change.
    /// </summary>
    [ComImport, Guid("e707dcde-d1cd-11d2-bab9-00c04f8eceae"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IAssemblyCache {
        [PreserveSig]
        int UninstallAssembly(uint dwFlags, [MarshalAs(UnmanagedType.LPWStr)] string pszAssemblyName, IntPtr pvReserved,
            out uint pulDisposition);

        [PreserveSig]
        int QueryAssemblyInfo(uint dwFlags, [MarshalAs(UnmanagedType.LPWStr)] string pszAssemblyName,
            ref FusionInstall.ASSEMBLY_INFO assemblyInfo);

        [PreserveSig]
        int CreateAssemblyCacheItem(uint dwFlags, IntPtr pvReserved, out IntPtr ppAsmItem,
            [MarshalAs(UnmanagedType.LPWStr)] string pszAssemblyName);

        [PreserveSig]
        int CreateAssemblyScavenger(out object ppAsmScavenger);

        [PreserveSig]
        int InstallAssembly(uint dwFlags, [MarshalAs(UnmanagedType.LPWStr)] string pszManifestFilePath, IntPtr pvReserved);
    }
}
