// Stand-in for the host SDK's SMath.Math namespace: the worksheet context and a minimal evaluator.
using System;
using System.Collections.Generic;
using System.Globalization;
using SMath.Manager;
using SMath.Math.Numeric;

namespace SMath.Math
{
    /// <summary>
    /// A variable or function definition: its name, its body terms and its argument terms.
    /// </summary>
    public class Definition
    {
        public Definition(string name, Term[] body, Term[] arguments)
        {
            Name = name;
            Body = body;
            Arguments = arguments;
        }

        public string Name { get; }
        public Term[] Body { get; }
        public Term[] Arguments { get; }
    }

    /// <summary>
    /// The worksheet's context: its file and the definitions added to it, in order.
    /// </summary>
    public class Store
    {
        private readonly List<Definition> definitions = new List<Definition>();

        /// <summary>
        /// The current worksheet's path; empty for an unsaved one.
        /// </summary>
        public string FileName = string.Empty;

        public IReadOnlyList<Definition> Definitions
        {
            get { return definitions; }
        }

        public void AddDefinition(Definition definition)
        {
            definitions.Add(definition);
        }
    }

    /// <summary>
    /// The host's preparation of terms before they are calculated; the stand-in has none to do.
    /// </summary>
    public static class Decision
    {
        public static Term[] Preprocessing(Term[] terms, ref Store context)
        {
            return terms;
        }
    }

    /// <summary>
    /// Calculates a single string or number operand; the stand-in is no math engine.
    /// </summary>
    public static class Expression
    {
        public static TNumber Calculate(Term[] terms, Store context)
        {
            if (terms.Length == 1 && terms[0].Type == TermType.Numeric)
            {
                string text = terms[0].Text;
                if (text.Length > 1 && text.StartsWith("\"") && text.EndsWith("\"")) return new TNumber(new TDouble(text, true));
                double value;
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) return new TNumber(new TDouble(text, false));
            }
            throw new NotSupportedException(string.Format("The stand-in cannot calculate: {0}",
                string.Join(" ", Array.ConvertAll(terms, t => t.Text))));
        }
    }
}
