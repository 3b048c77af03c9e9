// Stand-in for the host SDK's SMath.Manager namespace: terms, plug-in interfaces and host settings.
using System;
using System.IO;

namespace SMath.Manager
{
    /// <summary>
    /// Kinds of worksheet terms.
    /// </summary>
    public enum TermType
    {
        Numeric,
        Symbol,
        Local,
        Bracket
    }

    /// <summary>
    /// Ways of naming terms; the stand-in has one.
    /// </summary>
    public enum TermNaming
    {
        World
    }

    public enum ArgumentSections
    {
        Subst
    }

    public enum FunctionSections
    {
        Common
    }

    /// <summary>
    /// One postfix term of an expression. Two terms are equal when text, type and child count are.
    /// </summary>
    public class Term
    {
        public Term(string text, TermType type, int childCount)
        {
            Text = text;
            Type = type;
            ChildCount = childCount;
        }

        public string Text { get; set; }
        public TermType Type { get; }
        public int ChildCount { get; }

        public override bool Equals(object obj)
        {
            Term other = obj as Term;
            return other != null && other.Text == Text && other.Type == Type && other.ChildCount == ChildCount;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Text, Type, ChildCount);
        }
    }

    /// <summary>
    /// Describes one argument of a function that a plug-in handles.
    /// </summary>
    public class ArgumentInfo
    {
        public ArgumentInfo(ArgumentSections section)
        {
        }
    }

    /// <summary>
    /// Describes a function that a plug-in handles; its child count is the number of arguments.
    /// </summary>
    public class TermInfo
    {
        public TermInfo(string text, TermType type, string description, FunctionSections section, bool visible, ArgumentInfo[] arguments)
        {
            Text = text;
            Description = description;
            ChildCount = arguments.Length;
        }

        public string Text { get; }
        public string Description { get; }
        public int ChildCount { get; }

        /// <summary>
        /// With one naming there is nothing to change, so the term stays as it is.
        /// </summary>
        public static void ChangeTermNamingType(Term term, TermNaming from, TermNaming to)
        {
        }
    }

    /// <summary>
    /// Units; with one unit naming a unit keeps the name that it is given.
    /// </summary>
    public static class UnitInfo
    {
        public static string GetCurrentUnitName(string name)
        {
            return name;
        }
    }

    /// <summary>
    /// An assembly that a plug-in depends on.
    /// </summary>
    public class AssemblyInfo
    {
        public AssemblyInfo(string name, Version version, Guid guid)
        {
        }
    }

    /// <summary>
    /// The host's settings.
    /// </summary>
    public static class GlobalParams
    {
        public static string CurLang3Letter = "ENG";
        public static string SettingsDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WorksheetHost");
        public static string DecimalSymbol = ".";
        public static string DecimalSymbolStandard = ".";
        public static TermNaming namingWorld = TermNaming.World;
        public static TermNaming NamingType = TermNaming.World;
    }

    /// <summary>
    /// What every plug-in has.
    /// </summary>
    public interface IPlugin : IDisposable
    {
        AssemblyInfo[] Dependences { get; }
        void Initialize();
    }

    /// <summary>
    /// A plug-in that publishes the functions it handles.
    /// </summary>
    public interface IPluginHandleEvaluation : IPlugin
    {
        TermInfo[] TermsHandled { get; }
    }

    /// <summary>
    /// A plug-in that evaluates calls on their terms.
    /// </summary>
    public interface IPluginLowLevelEvaluation : IPlugin
    {
        bool ExpressionEvaluation(Term root, Term[][] args, ref SMath.Math.Store context, ref Term[] result);
    }

    /// <summary>
    /// A plug-in that evaluates calls on numbers.
    /// </summary>
    public interface IPluginMathNumericEvaluation : IPlugin
    {
        bool NumericEvaluation(Term value, SMath.Math.Numeric.TNumber[] args, ref SMath.Math.Numeric.TNumber result);
    }
}
