/*
 * Implements a worksheet function that reads another SMath .sm file and copies its variable and
 * function definitions into the calling worksheet's store. ExpressionEvaluation evaluates its
 * single argument to a file name, resolves it to a path and loads the file as XML. It then hands
 * each region's math input list to AddDefinitions. AddDefinitions turns the postfix input nodes
 * into terms and, when the last term is the assignment operator, splits them into name, parameters
 * and body before adding a Definition to the shared context. The function's result is the number
 * of definitions added, as a numeric term.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;

namespace include.Functions
{
    public class include : IFunction
    {
        /// <summary>
        /// Plugin.Initialize reads this field by reflection and creates one instance for each
        /// count, so only a one-argument include is registered.
        /// </summary>
        public static int[] Arguments = new int[] { 1 };

        private Term info;
        public Term Info
        {
            get { return info; }
        }

        /// <summary>
        /// Descriptions are keyed by three-letter language code, and GetTermInfo falls back to the
        /// ENG entry.
        /// </summary>
        private KeyValueList<string, string> description = new KeyValueList<string, string> {
                { "ENG", "include sm-file." },
                { "RUS", "подключить sm-файл." },
                { "UKR", "подключить sm-файл." },
                {"BEL", "подключить sm-файл." }
            };

        public include(int childCount)
        {
            info = new Term("include", TermType.Local, childCount);
        }

        public TermInfo GetTermInfo(string lang)
        {
            // Starts from the ENG text, and the loop replaces it with the last entry whose key
            // equals lang, so an unknown language keeps English.
            string des = description.Find(x => x.Key.Equals("ENG")).Value;
            foreach (var pair in description)
            {
                if (pair.Key.Equals(lang)) des = pair.Value;
            }

            return new TermInfo(
                info.Text,
                info.Type,
                des,
                FunctionSections.Common,
                true,
                new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Subst) }
                );
        }

        /// <summary>
        /// Rebuilds one math region from its postfix input nodes. If the region ends in an
        /// assignment, it adds one variable or function definition to context. Returns 1 or 0; null
        /// items, or items with no recognized node, give 0.
        /// </summary>
        public int AddDefinitions(XmlNodeList items, ref Store context)
        {
            int counter = 0;

            if (items == null) return counter;

            List<Term> Terms = new List<Term>();
            foreach (XmlNode n in items)
            {
                // Every node is expected to carry a type attribute, and node types other than the
                // four handled here are skipped.
                string type = n.Attributes["type"].Value;
                if (type.Equals("operand"))
                {
                    string text = n.InnerText;
                    try
                    {
                        // A missing style attribute makes these lookups throw, and the empty catch
                        // keeps the raw text. Units are looked up with a leading apostrophe, and
                        // strings get their quotes back so the decimal-symbol step below leaves
                        // them alone.
                        if (n.Attributes["style"].Value.Equals("unit")) text = UnitInfo.GetCurrentUnitName("'" + text);
                        if (n.Attributes["style"].Value.Equals("string")) text = string.Format(@"""{0}""", text);
                    }
                    catch { }
                    // Operands, including variable names, become leaf Numeric terms with no
                    // children.
                    Terms.Add(new Term(text, TermType.Numeric, 0));
                }
                else if (type.Equals("operator")) Terms.Add(new Term(n.InnerText, TermType.Symbol, int.Parse(n.Attributes["args"].Value)));
                else if (type.Equals("function"))
                {
                    Term term = new Term(n.InnerText, TermType.Local, int.Parse(n.Attributes["args"].Value));
                    // Function names are adapted to the current naming settings before being
                    // stored.
                    TermInfo.ChangeTermNamingType(term, GlobalParams.namingWorld, GlobalParams.NamingType);
                    Terms.Add(term);
                }
                else if (type.Equals("bracket")) Terms.Add(new Term(n.InnerText, TermType.Bracket, 0));
            }
            if (Terms.Count == 0) return counter;

            // Postfix order puts the assignment operator last, so a region ending in anything else
            // adds nothing.
            Term eq = Terms[Terms.Count - 1];
            if (eq.Text.Equals(":") && eq.Type == TermType.Symbol)
            {
                int index = Terms.Count - 2;
                // childs counts the operand slots still open in the right-hand side. Each operator
                // or function opens ChildCount slots, and every term fills one. Example: a:2+3 is
                // a 2 3 + :, and scanning back, + gives 2, 3 gives 1 and 2 gives 0, stopping at
                // index 0, the name a.
                int childs = 1;
                List<Term> body = new List<Term>();
                // The file stores numbers with the standard decimal symbol. They are converted
                // only when the current setting differs; string literals keep their text.
                bool change = !GlobalParams.DecimalSymbol.Equals(GlobalParams.DecimalSymbolStandard);
                // The loop never takes Terms[0] into the body; if the body is still open when
                // index reaches 0, Terms[0] is read as the name anyway.
                while (index > 0)
                {
                    eq = Terms[index];
                    if(change && !eq.Text.StartsWith(@"""")) eq.Text = eq.Text.Replace(GlobalParams.DecimalSymbolStandard, GlobalParams.DecimalSymbol);
                    body.Insert(0, eq);
                    if (eq.Type == TermType.Symbol || eq.Type == TermType.Local) childs += eq.ChildCount;
                    childs--;
                    index--;

                    if (childs == 0) break;
                }
                // The term just left of the body is the defined name. Example: f(x):x*2 is x f x 2
                // * :, where the body x 2 * ends at index 1, f is Local, and Terms[0..1), here x,
                // becomes the parameter list.
                eq = Terms[index];
                if (change) eq.Text = eq.Text.Replace(GlobalParams.DecimalSymbolStandard, GlobalParams.DecimalSymbol);
                // A Numeric name defines a variable with no parameters, while other term types,
                // such as a bracket, add nothing.
                if (eq.Type == TermType.Numeric)
                {
                    context.AddDefinition(new Definition(eq.Text, body.ToArray(), new Term[] { }));
                    counter++;
                }
                else if (eq.Type == TermType.Local)
                {
                    List<Term> Head = Terms.GetRange(0, index);
                    context.AddDefinition(new Definition(eq.Text, body.ToArray(), Head.ToArray()));
                    counter++;
                }
            }
            return counter;
        }

        public bool ExpressionEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            // The include function calculates the value of the argument, which must be a valid path to an *.sm file.

            Term[] Eq = Decision.Preprocessing(args[0], ref context);
            // Preprocessing and Calculate run against the caller's store, so the path may come
            // from worksheet variables; the value must be text.
            TDouble argument = (TDouble)Expression.Calculate(Eq, context).obj;
            if (!argument.isText) throw new Exception("String type parameter expected.");
            // Every double quote is removed, not only the enclosing pair.
            string filename = argument.Text.Replace(@"""", "");

            // указанный файл будем искать в записимости от аргумента:
            // 1) если аргумент принимает обычный формат - поиск производится по полному пути в папке SMath Settings\extensions
            // 2) если аргумент указан с корнем пути - будет искать указанный файл
            string directory, path;
            // A relative name is tried first under the extensions folder of the settings
            // directory, then next to the current worksheet.
            if (!Path.IsPathRooted(filename))
            {
                directory = Path.Combine(GlobalParams.SettingsDirectory, @"extensions");
                path = Path.Combine(directory, filename);
                if (!File.Exists(path))
                {
                    // ищем по относительному пути
                    if (!string.IsNullOrEmpty(context.FileName))
                    {
                        path = Path.Combine(Path.GetDirectoryName(context.FileName), filename);
                        // проверяем - не самого себя пытаемся подключить
                        if (path.Equals(Path.GetFullPath(context.FileName))) return false;
                    }
                    // A worksheet with no file name gets only the extensions path tried before
                    // this error.
                    if (!File.Exists(path)) throw new Exception("File not found: " + filename);
                }
            }
            else if (File.Exists(filename)) path = filename;
            else throw new Exception("File not found: " + filename);

            int count = 0; // счетчик добавленных функций
            try
            {
                XmlDocument doc = new XmlDocument();
                // A null resolver stops the loader from fetching external resources, such as DTDs,
                // that the file refers to.
                doc.XmlResolver = null;
                doc.Load(path);

                // Each top-level node is a region holding math/input directly. For a node with an
                // area child, each of that node's own children is tried instead.
                XmlNodeList body = doc.DocumentElement.ChildNodes;
                foreach (XmlNode node in body)
                {
                    XmlNode n = node.SelectSingleNode("area");
                    if (n != null)
                    {
                        XmlNodeList Area = node.ChildNodes;
                        foreach (XmlNode n1 in Area)
                        {
                            XmlNodeList input;
                            // The XmlNode indexer returns null for a missing child, so nodes
                            // without math input throw here and are skipped.
                            try { input = n1["math"]["input"].ChildNodes; }
                            catch { continue; }

                            count += AddDefinitions(input, ref context);
                        }
                        continue;
                    }

                    XmlNodeList inputs;
                    try { inputs = node["math"]["input"].ChildNodes; }
                    catch { continue; }

                    count += AddDefinitions(inputs, ref context);
                }
            }

            catch (Exception ex) { Plugin.LogInfo("[ERROR] " + ex.Message); }

            // Load or parse errors are only logged, so the result still counts the definitions
            // added before the failure.
            result = new Term[] { new Term(count.ToString(), TermType.Numeric, 0) };

            return true;
        }

        #region Numeric evaluation
        /// <summary>
        /// This function has no numeric form, and the method returns true without setting result.
        /// </summary>
        public bool NumericEvaluation(Term value, TNumber[] args, ref TNumber result)
        {
            // функция арифметических вычислений отсутствует
            return true;
        }
        #endregion
    }
}
