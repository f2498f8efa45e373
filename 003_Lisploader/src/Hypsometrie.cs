/*
 * Registers three AutoCAD commands that each find a base data folder in the registry, build an
 * AutoLISP (load "...") expression for a LISP file in that folder's Reports\Net subfolder, and
 * queue it on the active document followed by a LISP command name. Each command checks two
 * registry keys in turn and uses the first one whose DataDir value is non-empty. If neither key
 * has a value, a message box is shown and nothing is queued. The class also implements the
 * extension-application interface, with empty load and unload hooks.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Microsoft.Win32;

namespace Lisploader
{

    public class Hypsometrie : Autodesk.AutoCAD.Runtime.IExtensionApplication
    {
        public Hypsometrie() { }

        [Autodesk.AutoCAD.Runtime.CommandMethodAttribute("displayForm")]
        public void displayForm()
        {
            double nmrAccur;
            nmrAccur = default(double);
        }

        [Autodesk.AutoCAD.Runtime.CommandMethodAttribute("ExportHyps")]
        public static void ExportHyps()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            string RegKey;
            // This key is tried first; ExportHyps tries it before the :405 key, while ImportHyps
            // and PopisSite try the two keys in the opposite order.
            string strSubKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Autodesk\AutoCAD\R22.0\ACAD-1000:409\AEC\Directories";
            object DataDir_Data = Microsoft.Win32.Registry.GetValue(strSubKey, "DataDir", string.Empty);
            // "-" marks "no folder found". Only strSubKey being set to "-" below stops the
            // queuing; RegKey keeps "-" in that case.
            RegKey = "-";
            // Registry.GetValue returns null when the key does not exist and returns the given
            // string.Empty when the value is missing, so both cases fall through to the second
            // key.
            if (DataDir_Data != null && DataDir_Data.ToString() != string.Empty)
            {
                RegKey = Registry.GetValue(strSubKey, "DataDir", string.Empty).ToString();
            }
            else
            {
                strSubKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Autodesk\AutoCAD\R22.0\ACAD-1000:405\AEC\Directories";
                DataDir_Data = Registry.GetValue(strSubKey, "DataDir", string.Empty);
                if (DataDir_Data != null && DataDir_Data.ToString() != string.Empty)
                {
                    RegKey = Registry.GetValue(strSubKey, "DataDir", string.Empty).ToString();
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Report is only for Czech or English version of CIVIL 3D 2018. If you are using another language version, you can load file 'Hypsometrie.LSP' from directory 'C:\\ProgramData\\Autodesk\\C3D 2018\\LANG\\Data\\Reports\\Net\\' (LANG is language version) and run command 'ExportElevations'.");
                    // Setting the key to "-" makes the check below skip building and sending the
                    // LISP strings.
                    strSubKey = "-";
                }
            }
            if (strSubKey != "-")
            {
                string some_path;
                some_path = RegKey;
                // DataDir is concatenated without adding a separator, so it must end in a
                // backslash. For example, "C:\Data\" gives "C:\Data\Reports\Net\Hypsometrie.lsp".
                some_path += @"Reports\Net\Hypsometrie.lsp";
                some_path = "\"" + some_path + "\"";
                some_path = "(load " + some_path + ") ";
                // Backslashes become forward slashes because AutoLISP treats a backslash in a
                // string as an escape. The example becomes (load
                // "C:/Data/Reports/Net/Hypsometrie.lsp") with a trailing space that ends the input
                // like Enter.
                some_path = Microsoft.VisualBasic.Strings.Replace(some_path, "\\", "/");
                // The strings are queued and run in order after this command returns, so the file
                // is loaded before ExportElevations is typed. The flags mean: do not activate the
                // document, do not wrap up an inactive one, and echo the command.
                doc.SendStringToExecute(some_path, false, false, true);
                doc.SendStringToExecute("ExportElevations ", false, false, true);
            }

        }


        [Autodesk.AutoCAD.Runtime.CommandMethodAttribute("ImportHyps")]
        public static void ImportHyps()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            string RegKey;
            string strSubKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Autodesk\AutoCAD\R22.0\ACAD-1000:405\AEC\Directories";
            object DataDir_Data = Microsoft.Win32.Registry.GetValue(strSubKey, "DataDir", string.Empty);
            RegKey = "-";
            if (DataDir_Data != null && DataDir_Data.ToString() != string.Empty)
            {
                RegKey = Registry.GetValue(strSubKey, "DataDir", string.Empty).ToString();
            }
            else
            {
                strSubKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Autodesk\AutoCAD\R22.0\ACAD-1000:409\AEC\Directories";
                DataDir_Data = Registry.GetValue(strSubKey, "DataDir", string.Empty);
                if (DataDir_Data != null && DataDir_Data.ToString() != string.Empty)
                {
                    RegKey = Registry.GetValue(strSubKey, "DataDir", string.Empty).ToString();
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Report is only for Czech or English version of CIVIL 3D 2018. If you are using another language version, you can load file 'Hypsometrie.LSP' from directory 'C:\\ProgramData\\Autodesk\\C3D 2018\\LANG\\Data\\Reports\\Net\\' (LANG is language version) and run command 'ImportElevations'");
                    strSubKey = "-";
                }
            }
            if (strSubKey != "-")
            {
                string some_path;
                some_path = RegKey;
                some_path += @"Reports\Net\Hypsometrie.lsp";
                some_path = "\"" + some_path + "\"";
                some_path = "(load " + some_path + ") ";
                some_path = Microsoft.VisualBasic.Strings.Replace(some_path, "\\", "/");
                doc.SendStringToExecute(some_path, false, false, true);
                // Same order as the export path: the load must run first so that ImportElevations
                // exists when it is entered.
                doc.SendStringToExecute("ImportElevations ", false, false, true);
            }
        }


        [Autodesk.AutoCAD.Runtime.CommandMethodAttribute("PopisSite")]
        public static void PopisSite()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            string RegKey;
            string strSubKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Autodesk\AutoCAD\R22.0\ACAD-1000:405\AEC\Directories";
            object DataDir_Data = Microsoft.Win32.Registry.GetValue(strSubKey, "DataDir", string.Empty);
            RegKey = "-";
            if (DataDir_Data != null && DataDir_Data.ToString() != string.Empty)
            {
                RegKey = Registry.GetValue(strSubKey, "DataDir", string.Empty).ToString();
            }
            else
            {
                strSubKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Autodesk\AutoCAD\R22.0\ACAD-1000:409\AEC\Directories";
                DataDir_Data = Registry.GetValue(strSubKey, "DataDir", string.Empty);
                if (DataDir_Data != null && DataDir_Data.ToString() != string.Empty)
                {
                    RegKey = Registry.GetValue(strSubKey, "DataDir", string.Empty).ToString();
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Report is only for Czech or English version of CIVIL 3D 2018. If you are using another language version, you can load file 'Popis.LSP' from directory 'C:\\ProgramData\\Autodesk\\C3D 2018\\LANG\\Data\\Reports\\Net\\' (LANG is language version) and run command 'AFKoord'");
                    strSubKey = "-";
                }
            }
            if (strSubKey != "-")
            {
                string some_path;
                some_path = RegKey;
                // The same pattern loads a different file, popis.lsp, and then runs AFKoord.
                some_path += @"Reports\Net\popis.lsp";
                some_path = "\"" + some_path + "\"";
                some_path = "(load " + some_path + ") ";
                some_path = Microsoft.VisualBasic.Strings.Replace(some_path, "\\", "/");
                doc.SendStringToExecute(some_path, false, false, true);
                doc.SendStringToExecute("AFKoord ", false, false, true);
            }
        }

        /// <summary>
        /// AutoCAD calls Initialize when it loads the assembly and Terminate when it unloads it.
        /// Both are empty, so loading does no setup and the commands do all their work on demand.
        /// </summary>
        public void Initialize()
        {
        }

        public void Terminate()
        {
        }
    }
}
