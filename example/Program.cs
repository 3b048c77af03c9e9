/*
 * Runs the include plug-in from the command line the way a worksheet host would. It initializes
 * the plug-in and prints each function it publishes. It then evaluates include with the first
 * argument as a single numeric term, in a new Store whose file name comes from the optional second
 * argument. When the call is handled, it prints the result and every definition the store then
 * holds. Any exception prints its message and returns 1, and the finally block disposes the
 * plug-in on every path.
 */
using System;
using System.IO;
using System.Linq;
using SMath.Manager;
using SMath.Math;

namespace example
{
    /// <summary>
    /// Does the host's part: loads the plug-in and evaluates include(argument) in a new worksheet context.
    /// Usage: example "file.sm" [current-worksheet-path]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            include.Plugin plugin = new include.Plugin();
            plugin.Initialize();
            foreach (TermInfo info in plugin.TermsHandled)
            {
                Console.WriteLine(string.Format("{0}({1}) - {2}", info.Text, info.ChildCount, info.Description));
            }

            try
            {
                Store store = new Store();
                // The plug-in can look for relative include names in the folder of this worksheet
                // path, so it is made absolute here.
                if (args.Length > 1) store.FileName = Path.GetFullPath(args[1]);
                Term root = new Term("include", TermType.Local, 1);
                // The argument is passed unchanged, so a file name must carry its own double
                // quotes; an unquoted value such as 5 makes the plug-in throw.
                Term[][] arguments = { new[] { new Term(args[0], TermType.Numeric, 0) } };
                Term[] result = null;
                IPluginLowLevelEvaluation evaluation = plugin;
                // A false return means the plug-in declined the call, for example when it names
                // the current worksheet, and result must not be read.
                if (!evaluation.ExpressionEvaluation(root, arguments, ref store, ref result))
                {
                    Console.WriteLine(string.Format("include({0}) is left unevaluated.", args[0]));
                    return 0;
                }

                Console.WriteLine(string.Format("include({0}) = {1}", args[0], result[0].Text));
                foreach (Definition d in store.Definitions)
                {
                    Console.WriteLine(string.Format("{0}({1}) : {2}", d.Name,
                        string.Join(", ", d.Arguments.Select(t => t.Text)), string.Join(" ", d.Body.Select(t => t.Text))));
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
            finally
            {
                plugin.Dispose();
            }
        }
    }
}
