/*
 * Compiles a library from a text template at run time and forwards calls to it through reflection.
 * The static constructor runs once, before the class is first used. It decides whether to rebuild
 * the library, compiles it if needed, then loads it and caches one instance and four method
 * handles in static fields. The four instance methods forward to those cached handles, so every
 * Kolej object shares one underlying instance. A compile or load failure is raised while the type
 * initialises, wrapped by the runtime in a TypeInitializationException.
 */
using System;
using System.CodeDom.Compiler;
using System.Reflection;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.CSharp;
namespace Subassembly
{
    internal class Kolej
    {
        /// <summary>
        /// The single shared target of every forwarded call, created once by InitializeMethods.
        /// </summary>
        static object _subassemblyProxy = null;
        /// <summary>
        /// These are looked up by name. GetMethod gives null for a name the type lacks, and calling
        /// the matching forwarder then throws.
        /// </summary>
        static MethodInfo _DrawMethod = null, _GetLogicalNamesMethod = null, _GetInputParametersMethod = null, _GetOutputParametersMethod =null;

        /// <summary>
        /// Builds the proxy library when it is missing or its write time is earlier than the
        /// template's, then loads it. If the library exists but the template is gone, the existing
        /// library is loaded as it is.
        /// </summary>
        static Kolej()
        {
            // The library is kept beside this assembly, but the template is looked for beside the
            // host executable, so the two directories can differ.
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string dllFile = Path.Combine(dir, "fa56e29e0c08401cbf4230e2f0da0461_Proxy.dll");
            string utilDir = Path.GetDirectoryName(Application.ExecutablePath);
            string codeFile = Path.Combine(utilDir, @"ProxyDllTemplate.tpl");

            // For example, a library written before the template's last edit is rebuilt, while a
            // library as new as the template or newer is reused.
            bool compileCode = false;
            if (!File.Exists(dllFile)) compileCode = true;
            else
            {
                if (File.Exists(codeFile))
                {
                    DateTime dllDateTime = File.GetLastWriteTime(dllFile);
                    DateTime codeDateTime = File.GetLastWriteTime(codeFile);
                    if (dllDateTime < codeDateTime) compileCode = true;
                }
            }

            if (compileCode)
            {
                string ProxyDllTemplateText = File.ReadAllText(codeFile);
                // Each placeholder in the template is replaced by a fixed value before compiling,
                // which sets the class name, data file name and version text.
                string sourceCodes = ProxyDllTemplateText.Replace("%SubassemblyClassName_Proxy%", "Kolej");

                sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", "fa56e29e0c08401cbf4230e2f0da0461");
                 sourceCodes = sourceCodes.Replace("%Version_Proxy%", "10.4.442.0");
                string[] assembliesReferenced = {"System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll"};

                // The old library is removed before the compiler writes the new one to the same
                // path.
                if (File.Exists(dllFile)) File.Delete(dllFile);

                CompileCodes(sourceCodes, assembliesReferenced, dllFile);
            }

            // This runs on both paths, so a reused library is loaded in exactly the same way as a
            // freshly compiled one.
            InitializeMethods(dllFile);
        }

        private static void InitializeMethods(string dllFile)
        {
            try
            {
                // A load or lookup failure is thrown with its cause; the type name must match the
                // namespace the template produces.
                Assembly SubassemblyDll = Assembly.LoadFrom(dllFile);
                Type type = SubassemblyDll.GetType("Autodesk.SubassemblyComposer.CivilRuntime.Kolej", true);
                _DrawMethod = type.GetMethod("Draw");
                _GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = type.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = type.GetMethod("GetOutputParameters");
                _subassemblyProxy = Activator.CreateInstance(type);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Failed to load the proxy library " + dllFile, ex);
            }
        }

        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {      
            // The third argument requests debug information, and the output goes to disk at
            // outputDLLPath so that InitializeMethods can load it from there.
            CompilerParameters compilerParams = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
            compilerParams.GenerateExecutable = false;

            using (CSharpCodeProvider csCodeProvider = new CSharpCodeProvider())
            {
                CompilerResults cr = csCodeProvider.CompileAssemblyFromSource(compilerParams, sourceCodes);
                if (cr.Errors.HasErrors)
                {
                    // Every compiler diagnostic, warnings included, is joined one per line into
                    // the message.
                    throw new ApplicationException("Failed to compile assembly from source!" + string.Join(Environment.NewLine, cr.Errors.Cast<CompilerError>()));
                }
            }
        }

        public void Draw()
        {
            // Passing null as the argument list suits a method without parameters, and any return
            // value is discarded.
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }

    }
}
