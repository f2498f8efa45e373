/*
 * Saves the DataDir values of two setup registry keys, 409 and 405, when each test instance is
 * built. Tests rewrite them, and Dispose puts the saved values back; xUnit builds a new instance
 * per test, so every test ends with them restored. Each command is expected to queue a load of a
 * LISP file under DataDir, with backslashes turned to forward slashes, followed by the command
 * name.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>The LISP loader's commands, run through the example host with DataDir set as the setup would.</summary>
    public class LisploaderTests : IDisposable
    {
        private const string Setup = @"SOFTWARE\Autodesk\AutoCAD\R22.0\ACAD-1000:{0}\AEC\Directories";
        /// <summary>
        /// Null when the key or its value is absent; Write then deletes the value instead of
        /// storing null.
        /// </summary>
        private readonly object english = Read("409"), czech = Read("405");

        private static object Read(string language) =>
            Registry.LocalMachine.OpenSubKey(string.Format(Setup, language))?.GetValue("DataDir");

        private static void Write(string language, object dataDir)
        {
            if (dataDir != null)
                Registry.LocalMachine.CreateSubKey(string.Format(Setup, language)).SetValue("DataDir", dataDir);
            else
                Registry.LocalMachine.OpenSubKey(string.Format(Setup, language), true)?.DeleteValue("DataDir", false);
        }

        public void Dispose()
        {
            Write("409", english);
            Write("405", czech);
        }

        [Fact]
        public void ExportHypsLoadsTheLispFileOfTheEnglishSetupWithForwardSlashes()
        {
            Write("409", @"C:\Data\enu\");
            Write("405", null);
            Assert.Equal(new[] { "(load \"C:/Data/enu/Reports/Net/Hypsometrie.lsp\") ", "ExportElevations " },
                Host.Program.RunCommand("ExportHyps"));
        }

        [Fact]
        public void WithBothSetupsImportAndPopisTakeCzechAndExportTakesEnglish()
        {
            Write("409", @"C:\Data\enu\");
            Write("405", @"C:\Data\csy\");
            // With both keys set, ImportHyps and PopisSite read 405, while ExportHyps still reads
            // 409.
            Assert.Equal(new[] { "(load \"C:/Data/csy/Reports/Net/Hypsometrie.lsp\") ", "ImportElevations " },
                Host.Program.RunCommand("ImportHyps"));
            Assert.Equal(new[] { "(load \"C:/Data/csy/Reports/Net/popis.lsp\") ", "AFKoord " },
                Host.Program.RunCommand("PopisSite"));
            Assert.Equal("(load \"C:/Data/enu/Reports/Net/Hypsometrie.lsp\") ", Host.Program.RunCommand("ExportHyps")[0]);
        }

        [Fact]
        public void DisplayFormRunsAndQueuesNothing()
        {
            Assert.Empty(Host.Program.RunCommand("displayForm"));
        }
    }
}
