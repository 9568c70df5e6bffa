// Stand-in for CS-Script's CSScriptLibrary (not served on NuGet): CSScript.CompileCode and AsmHelper,
// the members VELTEVIK.DataConversion calls. Compiles with CodeDom's CSharpCodeProvider (mcs under Mono)
// against the assemblies loaded in the calling domain; scripts run in the current domain.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.CSharp;

namespace CSScriptLibrary
{
    /// <summary>Compiles script code to an assembly file.</summary>
    public static class CSScript
    {
        /// <summary>Compiles <paramref name="scriptText"/> to a temporary dll and returns its path;
        /// throws <see cref="CompilerException"/> listing the errors when it does not compile.</summary>
        public static string CompileCode(string scriptText)
        {
            string asmFile = Path.Combine(Path.GetTempPath(), "CSSCRIPT_" + Guid.NewGuid().ToString("N") + ".dll");
            CompilerParameters cp = new CompilerParameters { GenerateExecutable = false, GenerateInMemory = false, OutputAssembly = asmFile };
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic || string.IsNullOrEmpty(a.Location) || !names.Add(a.GetName().Name))
                    continue;
                cp.ReferencedAssemblies.Add(a.Location);
            }
            using (CSharpCodeProvider provider = new CSharpCodeProvider())
            {
                CompilerResults results = provider.CompileAssemblyFromSource(cp, scriptText ?? "");
                if (results.Errors.HasErrors)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (CompilerError err in results.Errors)
                        if (!err.IsWarning)
                            sb.AppendLine(err.ToString());
                    throw new CompilerException(sb.ToString());
                }
            }
            return asmFile;
        }
    }

    /// <summary>Script compile errors.</summary>
    public class CompilerException : ApplicationException
    {
        public CompilerException(string message) : base(message) { }
    }

    /// <summary>Loads a compiled script assembly and creates its objects.</summary>
    public class AsmHelper : IDisposable
    {
        private readonly string asmFile;
        private readonly bool deleteOnExit;
        private Assembly asm;

        /// <param name="domainName">Not used: the script is loaded into the current domain.</param>
        public AsmHelper(string asmFile, string domainName, bool deleteOnExit)
        {
            this.asmFile = asmFile;
            this.deleteOnExit = deleteOnExit;
            asm = Assembly.Load(File.ReadAllBytes(asmFile));
        }

        /// <summary>Creates the script type named <paramref name="typeName"/> ("*": the first public
        /// class that implements <typeparamref name="T"/>) and returns it as <typeparamref name="T"/>.</summary>
        public T CreateAndAlignToInterface<T>(string typeName) where T : class
        {
            Type type = asm.GetExportedTypes().FirstOrDefault(t => t.IsClass && !t.IsAbstract && typeof(T).IsAssignableFrom(t)
                && (typeName == "*" || t.FullName == typeName || t.Name == typeName));
            if (type == null)
                throw new TypeLoadException("No public class implementing " + typeof(T).FullName + " found for '" + typeName + "' in " + asmFile);
            return (T)Activator.CreateInstance(type);
        }

        public void Dispose()
        {
            asm = null;
            if (deleteOnExit)
            {
                try { File.Delete(asmFile); }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }
    }
}
