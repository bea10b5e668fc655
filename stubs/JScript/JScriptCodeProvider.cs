// Stand-in for Microsoft.JScript.JScriptCodeProvider (JScript.NET), which Mono does not have.
// It "compiles" only the JScriptEvaluator class that the library hands it: the compiled
// assembly is this one, whose JScriptEvaluator.Eval hands the expression to Jint.
using System;
using System.CodeDom.Compiler;
using System.Linq;

namespace Microsoft.JScript
{
    public class JScriptCodeProvider : CodeDomProvider
    {
        public override string FileExtension
        {
            get { return "js"; }
        }

        public override CompilerResults CompileAssemblyFromSource(CompilerParameters options, params string[] sources)
        {
            CompilerResults results = new CompilerResults(options.TempFiles);
            if (sources.Any(s => s.Contains("class JScriptEvaluator")))
                results.CompiledAssembly = typeof(JScriptEvaluator).Assembly;
            else
                results.Errors.Add(new CompilerError(string.Empty, 0, 0, "JS0001", "This stand-in compiles only the JScriptEvaluator class."));
            return results;
        }

        [Obsolete]
        public override ICodeGenerator CreateGenerator()
        {
            throw new NotSupportedException("The JScript stand-in generates no code.");
        }

        [Obsolete]
        public override ICodeCompiler CreateCompiler()
        {
            throw new NotSupportedException("The JScript stand-in compiles through CompileAssemblyFromSource only.");
        }
    }
}

/// <summary>
/// The evaluator class of the library's JScript source: Eval returns eval(expression) as a string.
/// </summary>
public class JScriptEvaluator
{
    public static string Eval(string expression)
    {
        return new Jint.Engine().Execute(expression).GetCompletionValue().ToString();
    }
}
