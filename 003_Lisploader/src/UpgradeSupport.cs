/*
 * Holds two static objects that are created when the class is first accessed: a VBA global object
 * and an AutoCAD COM application object created from a class ID.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;

namespace Lisploader
{
    internal static class UpgradeSupport
    {
        internal static VBA.Global VBAGlobal_definst = new VBA.GlobalClass();
        /// <summary>
        /// If creating the COM object fails, the first access to this class throws a
        /// TypeInitializationException.
        /// </summary>
        internal static Autodesk.AutoCAD.Interop.AcadApplication AutoCADAcadApplication_definst = (Autodesk.AutoCAD.Interop.AcadApplication)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("0D327DA6-B4DF-4842-B833-2CFF84F0948F")));
    }
};
