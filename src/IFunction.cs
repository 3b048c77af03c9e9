/*
 * Defines the contract each function class meets, so Plugin can discover, describe and dispatch it
 * by matching Info against terms.
 */
using SMath.Math;
using SMath.Math.Numeric;
using SMath.Manager;

namespace include
{
    public interface IFunction
    {
        Term Info { get; }
        TermInfo GetTermInfo(string lang);
        bool NumericEvaluation(Term value, TNumber[] args, ref TNumber result);
        bool ExpressionEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result);
    }
}
