using System;
using System.Windows.Forms;
using System.CodeDom.Compiler;
using System.Reflection;
using Microsoft.JScript;
using System.Text.RegularExpressions;

namespace Velnefen.Search
{
    /// <summary>
    /// Evaluates expression strings through JScript.NET eval, with the evaluator compiled in memory
    /// on first use.
    /// </summary>
    public static class JScript
    {
        #region Jscript expression

        private static Type _evaluatorType;
        private static object _evaluatorInstance;

        /// <summary>
        /// The class name here must match the name looked up with GetType in Initialize.
        /// </summary>
        private static readonly string _jscriptEvalClass =
        "import System;\r\n" +
        "    class JScriptEvaluator\r\n" +
        "    {\r\n" +
        "    public static function Eval(expression : String) : String\r\n" +
        "    {\r\n" +
        "    return eval(expression);\r\n" +
        "    }\r\n" +
        "    }";

        // This function is called only once by the Eval function
        // in order to create a runtime instance of this JScript.NET class. 
        private static void Initialize()
        {
            // Compile the JScript.NET code. 
            CodeDomProvider jscriptCodeProvider = new JScriptCodeProvider();

            CompilerParameters cp = new CompilerParameters();
            cp.GenerateInMemory = true;
            // Needed for the "import System" line in the compiled source.
            cp.ReferencedAssemblies.Add("system.dll");

            CompilerResults cr =
            jscriptCodeProvider.CompileAssemblyFromSource(cp, _jscriptEvalClass);

            Assembly a = cr.CompiledAssembly;

            // Get the evaluator type.
            _evaluatorType = a.GetType("JScriptEvaluator");

            // Create an instance of the 'evaluator' type, so we only 
            // have to get the Eval method once, thereby increasing efficiency.
            _evaluatorInstance =
            Activator.CreateInstance(_evaluatorType);
        }

        public static string Eval(string expression)
        {
            // Initialize the evaluator if necessary. 
            if (_evaluatorInstance == null)
                Initialize();

            Object result =
            _evaluatorType.InvokeMember(
            "Eval",
            BindingFlags.InvokeMethod,
            null,
            _evaluatorInstance,
            new object[] { expression });
            // A null eval result is passed back as null, not as an empty string.
            if (result != null)
                return result.ToString();
            return null;
        }

        /// <summary>
        /// Returns the text between "function(" and the closing ");", or null. For example,
        /// "eval(1+2)" becomes "eval(1+2);", which is 10 characters, so Substring(5, 10-4-3) gives
        /// "1+2". The match is greedy, so "eval(a);b(c);" yields "a);b(c". The function name goes
        /// into the pattern unescaped.
        /// </summary>
        public static string GetParameters(string code, string function = "eval")
        {
            string value = null;
            string pattern = string.Format(@"{0}\(.*\);", function);
            if (!code.EndsWith(";"))
                code += ";";
            Regex rx = new Regex(pattern, RegexOptions.ExplicitCapture);
            Match match = rx.Match(code);
            if (match.Success)
            {
                string param = match.Value.Substring(function.Length + 1, match.Value.Length - function.Length - 3);
                value = param;
            }
            return value;
        }
        #endregion
    }
}
