// Stand-in for ProxyDllTemplate.tpl, the proxy template that the subassembly designer's runtime
// installs beside the CAD host program. Kolej fills in the three placeholders and compiles it into
// its proxy library; each method here only reports that it ran.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        private static void Report(string method)
        {
            Console.WriteLine(method + ": %SubassemblyClassName_Proxy%, %XamlFileName_Proxy%.xaml, version %Version_Proxy%");
        }

        public void Draw() { Report("Draw"); }

        public void GetLogicalNames() { Report("GetLogicalNames"); }

        public void GetInputParameters() { Report("GetInputParameters"); }

        public void GetOutputParameters() { Report("GetOutputParameters"); }
    }
}
