using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using System.Text;
using Microsoft.CSharp;

namespace Subassembly {
    /// <summary>
    /// Static facade that compiles and loads a helper assembly from a text template, then forwards
    /// the four calls to one shared helper instance by reflection.
    /// </summary>
    internal class RStO12_Tafel_1_Zeile_3_V2020_1 {
        private static object _subassemblyProxy;
        private static MethodInfo _DrawMethod;
        private static MethodInfo _GetLogicalNamesMethod;
        private static MethodInfo _GetInputParametersMethod;
        private static MethodInfo _GetOutputParametersMethod;

        static RStO12_Tafel_1_Zeile_3_V2020_1() {
            _subassemblyProxy = null;
            _DrawMethod = null;
            _GetLogicalNamesMethod = null;
            _GetInputParametersMethod = null;
            _GetOutputParametersMethod = null;

            string assemblyDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string proxyDllFile = Path.Combine(assemblyDirectory, "bfc1db2d0d5d4507ae202d09d1112bff_Proxy.dll");
            string applicationDirectory = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            string templateFile = Path.Combine(applicationDirectory, "ProxyDllTemplate.tpl");

            bool needsCompile = false;
            // A missing helper always triggers a compile. An existing helper is rebuilt only when
            // the template is newer, and left unloaded when the template is absent.
            if (!File.Exists(proxyDllFile)) {
                needsCompile = true;
            } else {
                if (File.Exists(templateFile)) {
                    DateTime proxyWriteTime = File.GetLastWriteTime(proxyDllFile);
                    DateTime templateWriteTime = File.GetLastWriteTime(templateFile);
                    if (proxyWriteTime < templateWriteTime) {
                        needsCompile = true;
                    }
                } else {
                    // With the helper present but no template, the method returns before
                    // InitializeMethods, so every field stays null and each forwarding call fails.
                    return;
                }
            }

            if (needsCompile) {
                // Reaching this line with no helper and no template makes ReadAllText throw inside
                // the static constructor, which surfaces as TypeInitializationException on first
                // use of this class.
                string template = File.ReadAllText(templateFile);
                string sourceCodes = template.Replace("%SubassemblyClassName_Proxy%", "RStO12_Tafel_1_Zeile_3_V2020_1");
                sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", "bfc1db2d0d5d4507ae202d09d1112bff");
                sourceCodes = sourceCodes.Replace("%Version_Proxy%", "13.0.1361.0");
                string[] assembliesReferenced = new string[] { "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll" };
                if (File.Exists(proxyDllFile)) {
                    // The stale helper is deleted before compiling, so a failed compile leaves no
                    // file and the next load retries the compile.
                    File.Delete(proxyDllFile);
                }
                CompileCodes(sourceCodes, assembliesReferenced, proxyDllFile);
            }
            InitializeMethods(proxyDllFile);
        }

        private static void InitializeMethods(string dllFile) {
            try {
                Assembly proxyAssembly = Assembly.LoadFrom(dllFile);
                // The type name must match what the template declares once the class-name
                // placeholder is replaced; throwOnError makes a mismatch fall into the catch.
                Type proxyType = proxyAssembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.RStO12_Tafel_1_Zeile_3_V2020_1", true);
                _DrawMethod = proxyType.GetMethod("Draw");
                _GetLogicalNamesMethod = proxyType.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = proxyType.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = proxyType.GetMethod("GetOutputParameters");
                _subassemblyProxy = Activator.CreateInstance(proxyType);
            } catch (Exception) {
                throw;
            }
        }

        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath) {
            // The true argument asks for debug information, which is written beside the DLL.
            CompilerParameters parameters = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
            parameters.GenerateExecutable = false;
            using (CSharpCodeProvider provider = new CSharpCodeProvider()) {
                CompilerResults results = provider.CompileAssemblyFromSource(parameters, new string[] { sourceCodes });
                if (results.Errors.HasErrors) {
                    StringBuilder errors = new StringBuilder();
                    foreach (CompilerError error in results.Errors) {
                        errors.AppendLine(error.ToString());
                    }
                    throw new ApplicationException("Failed to compile assembly from source!" + errors.ToString());
                }
            }
        }

        public void Draw() {
            // Null is passed as the argument list, so each helper method must take no parameters.
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetLogicalNames() {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetOutputParameters() {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetInputParameters() {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }
    }
}
