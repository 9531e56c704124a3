using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.CSharp;

namespace RALDALIN.Client.Infrastructure
{
    public class CompileHelper
    {
        /// <summary>
        /// SetCompilerParameters writes into this one shared object on every compile, so references
        /// added between calls accumulate here.
        /// </summary>
        CompilerParameters _options;
        List<string> _referencedAssemblies;
        /// <summary>
        /// Kept after each compile so WriteErrorLog can read the compiler's output text.
        /// </summary>
        CompilerResults _result;



        /// <summary>
        /// When empty, OutputAssembly is left unset.
        /// </summary>
        string _assemblyName = string.Empty;
        public string OutputAssemblyName
        {
            get { return _assemblyName; }
            set { _assemblyName = value; }
        }

        /// <summary>
        /// Seeds the reference list with the three base assemblies that every compile gets.
        /// </summary>
        public CompileHelper()
        {
            _options = new CompilerParameters();
            _referencedAssemblies = new List<string>();
            _referencedAssemblies.Add("System.dll");

            _referencedAssemblies.Add("mscorlib.dll");
            _referencedAssemblies.Add("System.Data.dll");
        }


        public void AddReferencedAssembly(string referencedAssembly)
        {
            _referencedAssemblies.Add(referencedAssembly);
        }

        public void AddReferencedAssembly(Type type)
        {
            string assemblyName = type.Assembly.CodeBase;
            if (assemblyName.StartsWith("file:///"))
            {
                assemblyName = assemblyName.Substring("file:///".Length);
            }
            _referencedAssemblies.Add(assemblyName);
        }

        /// <summary>
        /// Compiles all sources together into one in-memory assembly; on real errors it calls
        /// WriteErrorLog and then throws.
        /// </summary>
        public Assembly CompileFromText(params string[] sources)
        {
            using (var provider = new CSharpCodeProvider())
            {

                // Must run before compiling so references added since the last call reach the
                // options.
                SetCompilerParameters();
                _result = provider.CompileAssemblyFromSource(_options, sources);

                // Warnings are also counted in Errors, so only real errors send the compile
                // to the error branch.
                if (!_result.Errors.HasErrors)
                {
                    return _result.CompiledAssembly;
                }
                else
                {
                    WriteErrorLog(sources);

                    throw new Exception("动态编译错误!");
                }
            }
        }

        /// <summary>
        /// Copies the reference list into the options, skipping names already present, so repeated
        /// compiles add no duplicate entries.
        /// </summary>
        private void SetCompilerParameters()
        {
            foreach (string referenced in _referencedAssemblies)
            {
                if (!_options.ReferencedAssemblies.Contains(referenced))
                {
                    _options.ReferencedAssemblies.Add(referenced);
                }
            }

            // Builds a library and keeps it in memory.
            _options.GenerateExecutable = false;
            _options.GenerateInMemory = true;

            if (!ValidationHelper.IsNullOrEmpty(_assemblyName))
            {
                _options.OutputAssembly = _assemblyName;
            }

            //优化选项
            _options.CompilerOptions = "/optimize";

        }

        /// <summary>
        /// Builds a text of each source followed by each line of compiler output from _result, so
        /// it needs a finished compile.
        /// </summary>
        private void WriteErrorLog(params string[] sources)
        {
            StringHelper strHelper = new StringHelper();
            strHelper.AppendNewLine("=================================== 动态编译错误 ===========================================");

            strHelper.AppendNewLine("================= 源字符串: ");
            foreach (string source in sources)
            {
                strHelper.AppendNewLine(source);
            }

            strHelper.AppendNewLine("================= 错误原因: ");
            foreach (string error in this._result.Output)
            {
                strHelper.AppendNewLine(error);
            }
        }
    }
}
