/*
 * Hosts the plugin inside SMath. Initialize finds every IFunction class in this assembly by
 * reflection, builds one instance per entry of its static Arguments array and publishes their
 * TermInfo. Evaluation calls from the host go to the first instance whose Info equals the term.
 * Failures are written to log.txt beside the assembly and then rethrown. Dispose deletes that log.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Security.Permissions;
using SMath.Math;
using SMath.Math.Numeric;
using SMath.Manager;

namespace include
{
    public class Plugin : IPluginLowLevelEvaluation, IPluginMathNumericEvaluation, IPluginHandleEvaluation
    {
        private TermInfo[] termInfo;
        private AssemblyInfo[] dependences;
        private List<IFunction> functions;

        public TermInfo[] TermsHandled
        {
            get { return termInfo; }
        }

        public AssemblyInfo[] Dependences
        {
            get { return dependences; }
        }

        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI, so it is converted to a local path before the directory
                // is taken.
                return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            }
        }

        public static string LogFile
        {
            get
            {
                return Path.Combine(AssemblyDirectory, "log.txt");
            }
        }

        /// <summary>
        /// Demands a code-access write permission for the path and returns false when the demand is
        /// refused.
        /// </summary>
        private static bool CanWrite(string path)
        {
            FileIOPermission f = new FileIOPermission(FileIOPermissionAccess.Write, path);
            try
            {
                f.Demand();
                return true;
            }
            catch { return false; }
        }

        public static void LogInfo(string text)
        {
            // Each entry is one line holding the short date, the long time and then the text,
            // appended in UTF-8.
            if (!CanWrite(LogFile)) return;

            File.AppendAllText(LogFile, string.Format(@"{0} {1} {2}{3}",
                DateTime.Now.ToShortDateString(),
                DateTime.Now.ToLongTimeString(),
                text, Environment.NewLine
                ),
                System.Text.Encoding.UTF8
           );
        }

        public void Initialize()
        {
            // Declares a dependency on SMath Studio version 0.96.
            dependences = new AssemblyInfo[] {
                new AssemblyInfo(
                "SMath Studio",
                new Version(0, 96),
                new Guid("a37cba83-b69c-4c71-9992-55ff666763bd"))
            };

            functions = new List<IFunction>();
            // Starts empty so that a failed scan still leaves a usable array.
            termInfo = new TermInfo[] { };

            List<TermInfo> terms = new List<TermInfo>();

            // An exception stops the scan, but the functions and terms collected so far stay
            // registered.
            try
            {
                foreach (Type t in Assembly.GetExecutingAssembly().GetTypes())
                {
                    #region Handler
                    // ищем все объекты классов, реализующих интерфейс IFunction
                    if (t.IsClass && typeof(IFunction).IsAssignableFrom(t))
                    {
                        // выявляем все реализации у каждой функции.
                        // Для этих целей используем массив int[] с числами аргументов.

                        FieldInfo fi = t.GetField(@"Arguments", BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField);
                        // Classes without a public static Arguments field are skipped, and each
                        // listed count needs a constructor taking one int.
                        if (fi != null)
                        {
                            int[] Arguments = (int[])fi.GetValue(null);
                            foreach (int i in Arguments)
                            {
                                functions.Add((IFunction)Activator.CreateInstance(t, i));
                            }
                        }
                    }
                    #endregion
                }
                foreach (IFunction f in functions)
                {
                    // Descriptions use the host's current three-letter language code.
                    TermInfo tm = f.GetTermInfo(GlobalParams.CurLang3Letter);
                    terms.Add(tm);
                    LogInfo(string.Format("[INFO ] [Plugin.Initialize()] {0}({1}) - {2}", tm.Text, tm.ChildCount, tm.Description));
                }

            }
            catch (Exception ex) { LogInfo("[ERROR] [Plugin.Initialize()] " + ex.Message); }

            termInfo = terms.ToArray();
            LogInfo(string.Format("[INFO ] [Plugin.Initialize()] Successfully. {0} functions loaded.", termInfo.Length));
        }

        public void Dispose()
        {
            #region Termination functions
            // Delete errors are ignored.
            try { File.Delete(LogFile); }
            catch { }
            #endregion
        }

        public bool ExpressionEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            // Only local function terms can belong to this plugin, and false reports the term as
            // not handled.
            if (root.Type != TermType.Local) return false;
            foreach (IFunction f in functions)
            {
                if (f.Info.Equals(root))
                {
                    try { return f.ExpressionEvaluation(root, args, ref context, ref result); }
                    catch (Exception ex)
                    {
                        LogInfo("[ERROR] [Plugin.ExpressionEvaluation()] "+
                            string.Format("{0}({1}) {2}", root.Text, root.ChildCount, ex.Message)
                            );
                        // Rethrowing after logging passes the original error back to the host.
                        throw;
                    }
                }
            }

            return false;
        }

        public bool NumericEvaluation(Term value, TNumber[] args, ref TNumber result)
        {
            // Mirrors ExpressionEvaluation: the same Local check, the same first-match dispatch
            // and the same log-then-rethrow handling.
            if (value.Type != TermType.Local) return false;
            foreach (IFunction f in functions)
            {
                if (f.Info.Equals(value))
                {
                    try { return f.NumericEvaluation(value, args, ref result); }
                    catch (Exception ex)
                    {
                        LogInfo("[ERROR] [Plugin.NumericEvaluation()] "+
                            string.Format("{0}({1}) {2}", value.Text, value.ChildCount, ex.Message)
                            );
                        throw;
                    }
                }
            }

            return false;
        }
    }
}
