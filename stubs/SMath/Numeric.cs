// Stand-in for the host SDK's SMath.Math.Numeric namespace: calculated values.
namespace SMath.Math.Numeric
{
    /// <summary>
    /// A calculated value: a number or a text.
    /// </summary>
    public class TDouble
    {
        public TDouble(string text, bool isText)
        {
            Text = text;
            this.isText = isText;
        }

        public string Text { get; }
        public bool isText { get; }
    }

    /// <summary>
    /// The result of a calculation.
    /// </summary>
    public class TNumber
    {
        public TNumber(TDouble obj)
        {
            this.obj = obj;
        }

        public TDouble obj;
    }
}
