/*
 * Reads localized strings by numeric ID from a Win32 resource DLL that sits next to this assembly.
 * The static constructor opens the DLL once, as data only, and keeps its handle. Each LoadString
 * call then reads through that handle, so a failed load shows up on the class's first use.
 */
using System;
using System.Reflection;
using System.IO;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace C3DCzechSubassembly
{
    /// <summary>
    /// class ResourceLoader - loads resource strings located in the satelite 
    /// resource dll of the current culture
    /// </summary>	
    static class ResourceLoader
    {
        #region Private Data
        /// <summary>
        /// Module handle of the resource DLL, set once by the static constructor and read by every
        /// LoadString call.
        /// </summary>
        private static IntPtr _fileHandle;

        private static class NativeMethods
        {
            [DllImport("kernel32.dll", SetLastError = true)]
            internal static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, UInt32 dwFlags);

            [DllImport("User32.dll")]
            internal static extern int LoadString(IntPtr hInstance, int uID, StringBuilder lpBuffer, int nBufferMax);

            [DllImport("coredll.dll", SetLastError = true)]
            internal static extern int GetLastError();

            [DllImport("kernel32.dll", SetLastError = true)]
            internal static extern bool FreeLibrary(IntPtr hModule);

            internal static UInt32 LOAD_LIBRARY_AS_DATAFILE = 0x00000002;

        }
        #endregion
        #region Constructors
        static ResourceLoader()
        {
            // try on the same depth to load the resource
            string thisAssemblyName = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // The DLL is looked for only in the folder that holds this assembly's file.
            string dirName = Directory.GetParent(thisAssemblyName).ToString();


            // Load Win32 DLL
            _fileHandle = NativeMethods.LoadLibraryEx(
                dirName +"\\C3DCzechSubassembliesRC.dll",
                IntPtr.Zero,
                NativeMethods.LOAD_LIBRARY_AS_DATAFILE);

            // A zero handle means the load failed. An exception thrown from a static constructor
            // reaches callers as a TypeInitializationException, and the class stays unusable from
            // then on.
            if (_fileHandle.ToInt64() == 0)
                throw new Win32Exception(Marshal.GetLastWin32Error());

        }
        #endregion Constructors

        #region Internal methods

        internal static string LoadString(int uid)
        {
            StringBuilder buf = new StringBuilder(500);

            // The text is copied into a buffer of 500 characters.
            NativeMethods.LoadString(_fileHandle, uid, buf, buf.Capacity + 1);
            string str = buf.ToString();

            // An empty result counts as failure, so a missing ID, or a resource whose text is
            // empty, throws a Win32Exception with the last Win32 error.
            if (str == "")
                throw new Win32Exception(Marshal.GetLastWin32Error());

            return str;
        }
        #endregion
    }
}
