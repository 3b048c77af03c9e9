/*
 * Drives the include plug-in against real files in a temporary folder made for each test. The
 * constructor points GlobalParams.SettingsDirectory into that folder and initializes a plug-in.
 * Each test builds worksheets from the small XML helpers and calls include through
 * ExpressionEvaluation. Dispose restores the language and decimal symbol that tests change and
 * deletes the folder. The tests cover the published description in each language, the log file,
 * the definitions that loading adds, the order in which files are searched for, and how bad input
 * is handled.
 */
using System;
using System.IO;
using System.Linq;
using SMath.Manager;
using SMath.Math;
using Xunit;

// GlobalParams and the log file are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace include.Tests
{
    /// <summary>
    /// Drives the plug-in as the host does: Initialize, then include(...) calls through ExpressionEvaluation.
    /// </summary>
    public class PluginTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets its own folder.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("include-tests").FullName;
        private readonly Plugin plugin = new Plugin();

        public PluginTests()
        {
            // This must run before Initialize, because the extensions folder the plug-in searches
            // lies under this directory.
            GlobalParams.SettingsDirectory = Path.Combine(dir, "settings");
            plugin.Initialize();
        }

        public void Dispose()
        {
            // Dispose removes the log file, so it runs before the folder is deleted.
            plugin.Dispose();
            GlobalParams.CurLang3Letter = "ENG";
            GlobalParams.DecimalSymbol = ".";
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Builds one postfix element: args is how many operands it takes, and style marks strings
        /// and units. For example, E("operator", ":", 2) gives an element with type="operator",
        /// args="2" and an empty style, holding ":".
        /// </summary>
        private static string E(string type, string text, int args = 0, string style = "")
        {
            return string.Format(@"<e type=""{0}"" args=""{1}"" style=""{2}"">{3}</e>", type, args, style, text);
        }

        private static string Region(params string[] elements)
        {
            return string.Format("<region><math><input>{0}</input></math></region>", string.Concat(elements));
        }

        /// <summary>
        /// The postfix form of a: 5 is a, then 5, then the two-operand assignment; including it
        /// adds the definition a()=5.
        /// </summary>
        private static readonly string Variable = Region(E("operand", "a"), E("operand", "5"), E("operator", ":", 2));

        private static string Sheet(string path, params string[] regions)
        {
            // Creates parent folders as needed, including the nested extensions path.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, string.Format("<worksheet>{0}</worksheet>", string.Concat(regions)));
            return path;
        }

        private static string Quote(string text)
        {
            return string.Format(@"""{0}""", text);
        }

        /// <summary>
        /// Returns the result's text, or null when the call is left unevaluated.
        /// </summary>
        private string Include(string argument, Store store, Term root = null)
        {
            Term[] result = null;
            Term[][] args = { new[] { new Term(argument, TermType.Numeric, 0) } };
            // The default root is include with one child, which is the form the plug-in handles;
            // tests pass other roots to see them declined.
            bool handled = plugin.ExpressionEvaluation(root ?? new Term("include", TermType.Local, 1), args, ref store, ref result);
            return handled ? result[0].Text : null;
        }

        private static string Show(Definition d)
        {
            return string.Format("{0}({1})={2}", d.Name,
                string.Join(" ", d.Arguments.Select(t => t.Text)), string.Join(" ", d.Body.Select(t => t.Text)));
        }

        [Fact]
        public void StartUp_PublishesIncludeInHostLanguage_LogsIt_DisposeRemovesLog()
        {
            plugin.Dispose();
            GlobalParams.CurLang3Letter = "RUS";
            Plugin started = new Plugin();
            started.Initialize();
            TermInfo info = Assert.Single(started.TermsHandled);
            // With the Russian language code the description is published in Russian.
            Assert.Equal(("include", 1, "подключить sm-файл."), (info.Text, info.ChildCount, info.Description));
            Assert.Contains("Successfully. 1 functions loaded.", File.ReadAllText(Plugin.LogFile));
            started.Dispose();
            Assert.False(File.Exists(Plugin.LogFile));

            // The same instance can be initialized again after Dispose; an unknown language code
            // falls back to the English description.
            GlobalParams.CurLang3Letter = "XYZ";
            started.Initialize();
            Assert.Equal("include sm-file.", Assert.Single(started.TermsHandled).Description);
        }

        [Fact]
        public void Loading_AddsEachDefinition_AndConvertsDecimalSymbol()
        {
            string sheet = Sheet(Path.Combine(dir, "lib.sm"),
                Variable,
                Region(),
                Region(E("operand", "x"), E("function", "f", 1), E("operand", "x"), E("operand", "1"),
                    E("operator", "+", 2), E("operator", ":", 2)),
                Region(E("operand", "s"), E("operand", "a.b", style: "string"), E("operator", ":", 2)),
                Region(E("operand", "L"), E("operand", "3"), E("operand", "m", style: "unit"),
                    E("operator", "*", 2), E("operator", ":", 2)),
                "<region><area />" + Region(E("operand", "b"), E("operand", "2.5"), E("operator", ":", 2)) + "</region>",
                "<region><text>note</text></region>",
                Region(E("operand", "a"), E("operand", "1"), E("operator", "+", 2)));

            Store store = new Store();
            // The result is the count of definitions added: a, f, s, L and the nested b make 5.
            // The empty region, the text region and the non-assignment a+1 add nothing.
            Assert.Equal("5", Include(Quote(sheet), store));
            Assert.Equal(new[] { "a()=5", "f(x)=x 1 +", "s()=\"a.b\"", "L()=3 'm *", "b()=2.5" }, store.Definitions.Select(Show));

            // A comma decimal symbol converts the number 2.5 to 2,5 but leaves the string "a.b"
            // unchanged.
            GlobalParams.DecimalSymbol = ",";
            store = new Store();
            Include(Quote(sheet), store);
            Assert.Equal(new[] { "s()=\"a.b\"", "b()=2,5" }, new[] { Show(store.Definitions[2]), Show(store.Definitions[4]) });
        }

        [Fact]
        public void FindingTheFile_ExtensionsFolderFirst_ThenBesideWorksheet_ThenRootedPath()
        {
            string sheets = Path.Combine(dir, "sheets");
            Sheet(Path.Combine(GlobalParams.SettingsDirectory, "extensions", "ext.sm"), Variable);
            Sheet(Path.Combine(sheets, "ext.sm"), Variable, Variable);
            string near = Sheet(Path.Combine(sheets, "near.sm"), Variable, Variable);

            Store store = new Store { FileName = Path.Combine(sheets, "main.sm") };
            // ext.sm exists in the extensions folder with one definition and beside the worksheet
            // with two, so the result 1 shows the extensions folder is searched first.
            Assert.Equal("1", Include(Quote("ext.sm"), store));
            Assert.Equal("2", Include(Quote("near.sm"), store));
            // A rooted path is found even when the store has no file name.
            Assert.Equal("2", Include(Quote(near), new Store()));
        }

        [Fact]
        public void FindingTheFile_MissingThrows_IncludingItselfIsLeftUnevaluated()
        {
            // The error message holds the name without its quotes.
            Assert.Equal("File not found: none.sm", Assert.Throws<Exception>(() => Include(Quote("none.sm"), new Store())).Message);
            string rooted = Path.Combine(dir, "none.sm");
            Assert.Equal("File not found: " + rooted, Assert.Throws<Exception>(() => Include(Quote(rooted), new Store())).Message);

            string self = Sheet(Path.Combine(dir, "self.sm"), Variable);
            Store store = new Store { FileName = self };
            // Including the current worksheet is left unevaluated and adds no definitions.
            Assert.Null(Include(Quote("self.sm"), store));
            Assert.Empty(store.Definitions);
        }

        [Fact]
        public void Errors_NonXmlGivesZeroAndLogs_NumberThrows_OtherTermsAreNotHandled()
        {
            string text = Path.Combine(dir, "text.sm");
            File.WriteAllText(text, "not a worksheet");
            // A file that is not XML gives 0 and logs an error line instead of throwing.
            Assert.Equal("0", Include(Quote(text), new Store()));
            Assert.Contains("[ERROR] ", File.ReadAllText(Plugin.LogFile));

            Assert.Equal("String type parameter expected.", Assert.Throws<Exception>(() => Include("5", new Store())).Message);
            // A root of the wrong type or with the wrong child count is not handled.
            Assert.Null(Include(Quote(text), new Store(), new Term("include", TermType.Symbol, 1)));
            Assert.Null(Include(Quote(text), new Store(), new Term("include", TermType.Local, 2)));
        }
    }
}
