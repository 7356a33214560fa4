// Stand-in for Microsoft.Office.Interop.Excel: the font colour and data validation of a range,
// kept on its cells.
using System;

namespace Microsoft.Office.Interop.Excel
{
    public class Font
    {
        private readonly Range mRange;

        internal Font(Range range)
        {
            mRange = range;
        }

        public object Color { get { return mRange.GetFormat("Font.Color") ?? 0.0; } set { mRange.SetFormat("Font.Color", value); } }
        public object TintAndShade { get { return mRange.GetFormat("Font.TintAndShade") ?? 0.0; } set { mRange.SetFormat("Font.TintAndShade", value); } }
    }

    /// <summary>A range's validation rule. Excel itself checks typed input against it; here it is only kept.</summary>
    public class Validation
    {
        private readonly Range mRange;

        internal Validation(Range range)
        {
            mRange = range;
        }

        /// <summary>The rule's XlDVType, or -1 when the range has none.</summary>
        public int Type { get { var t = mRange.GetFormat("Validation.Type"); return t == null ? -1 : (int)t; } }
        public string Formula1 { get { return Convert.ToString(mRange.GetFormat("Validation.Formula1")); } }
        public bool IgnoreBlank { get { return Get("IgnoreBlank", true); } set { mRange.SetFormat("Validation.IgnoreBlank", value); } }
        public bool InCellDropdown { get { return Get("InCellDropdown", true); } set { mRange.SetFormat("Validation.InCellDropdown", value); } }
        public bool ShowError { get { return Get("ShowError", true); } set { mRange.SetFormat("Validation.ShowError", value); } }
        public string ErrorTitle { get { return (string)mRange.GetFormat("Validation.ErrorTitle") ?? ""; } set { mRange.SetFormat("Validation.ErrorTitle", value); } }
        public string ErrorMessage { get { return (string)mRange.GetFormat("Validation.ErrorMessage") ?? ""; } set { mRange.SetFormat("Validation.ErrorMessage", value); } }

        private bool Get(string name, bool dflt)
        {
            return (bool?)mRange.GetFormat("Validation." + name) ?? dflt;
        }

        /// <summary>Sets the rule; as in Excel this fails where the range already has one.</summary>
        public void Add(XlDVType Type, object AlertStyle = null, object Operator = null, object Formula1 = null, object Formula2 = null)
        {
            // Where a range has no rule, Excel raises an error on reading Type; here -1 is given,
            // and this check relies on it.
            if (this.Type != -1)
                throw new InvalidOperationException("The range already has a validation rule.");
            // AlertStyle, Operator and Formula2 are dropped here; Excel keeps them with the rule.
            mRange.SetFormat("Validation.Type", (int)Type);
            mRange.SetFormat("Validation.Formula1", AsFormula(Formula1));
        }

        private static string AsFormula(object value)
        {
            if (value == null || value is System.Reflection.Missing)
                return null;
            return value is DateTime ? ((DateTime)value).ToOADate().ToString(System.Globalization.CultureInfo.InvariantCulture)
                : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public void Delete()
        {
            foreach (var name in new[] { "Type", "Formula1", "IgnoreBlank", "InCellDropdown", "ShowError", "ErrorTitle", "ErrorMessage" })
                mRange.SetFormat("Validation." + name, null);
        }
    }
}
