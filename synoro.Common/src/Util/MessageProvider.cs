using System;
using Synoro.Products.Common.Properties;

namespace Synoro.Products.Common.Util
{
    /// <summary>
    ///     Provides messages
    /// </summary>
    public class MessageProvider
    {
        /// <summary>
        /// Gets date validation errors.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <returns></returns>
        public static string GetValidationErrorMessage(string format, DateTime? minValue = null, DateTime? maxValue = null)
        {
            // With neither bound given the range part stays empty and only the format is reported.
            string valuemsg = "";
            // Both bounds give a "within" text, a single bound gives a greater-or-equal or
            // lower-or-equal text.
            if (minValue != null && maxValue != null)
                valuemsg = String.Format(CommonResources.MessageProvider_Validation_Within, 
                    ((DateTime)minValue).ToString(format), ((DateTime)maxValue).ToString(format));
            else if (minValue != null)
                valuemsg = String.Format(CommonResources.MessageProvider_Validation_GreaterEqual,
                    ((DateTime)minValue).ToString(format));
            else if(maxValue != null)
                valuemsg = String.Format(CommonResources.MessageProvider_Validation_LowerEqual,
                    ((DateTime)maxValue).ToString(format));

            return String.Format(CommonResources.MessageProvider_Validation_Date_Message, format, valuemsg);
        }

        /// <summary>Gets the number validation errors.</summary>
        /// <param name="nt">The nt (Integer, Double, Percentage).</param>
        /// <param name="greaterThan">If true the min value >= minvalue</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="lessThan">If True: The value is <= maxvalue.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <returns>returns a Number validation message</returns>
        public static string GetValidationErrorMessage(NumberType nt, bool greaterThan, decimal minValue, bool lessThan, decimal maxValue)
        {
            // Any type other than Integer or Double is reported as a percentage.
            var typ = "";
            switch (nt)
            {
                case NumberType.Integer: typ = CommonResources.MessageProvider_Validation_Integer;
                    break;
                case NumberType.Double: typ = CommonResources.MessageProvider_Validation_Double;
                    break;
                default: typ = CommonResources.MessageProvider_Validation_Percentage;
                    break;
            }

            // A false flag appends "-" plus the equal text to mark the bound as inclusive; a
            // maximum of Decimal.MaxValue means no upper bound and leaves out the upper part.
            return String.Format(CommonResources.MessageProvider_Validation_Number_Message,
                                 typ,
                                 !greaterThan ? "-" + CommonResources.TextEqual : "",
                                 minValue,
                                 maxValue ==  Decimal.MaxValue ? "": String.Format(CommonResources.MessageProvider_Validation_LessThan, 
                                 !lessThan ? "-" + CommonResources.TextEqual : "",
                                 maxValue)
                                 );
        }

        /// <summary>
        /// Gets the choice validation error.
        /// </summary>
        /// <param name="allowedValues">The allowed values.</param>
        /// <param name="emptyValueAllowed">if set to <c>true</c> [empty value allowed].</param>
        /// <returns></returns>
        public static string GetValidationErrorMessage(string[] allowedValues, bool emptyValueAllowed)
        {
            string pathlist = "";

            // The items are quoted and joined as a list, e.g. a, b, c give "a", "b" or "c"; a
            // single item gets no separator and an empty array gives an empty list.
            for (var id = 0; id < allowedValues.Length; ++id)
            {
                var item = allowedValues[id];
                if (id != 0)
                {
                    if (id == allowedValues.Length - 1)
                    {
                        if (allowedValues.Length > 1)
                            pathlist += " or ";
                    }
                    else
                        pathlist += ", ";
                }
                pathlist += "\"" + item + "\"";
            }
            
            // The empty-allowed text is only added when an empty value is accepted.
            return String.Format(CommonResources.MessageProvider_Validation_Choice_Message, pathlist, emptyValueAllowed ? CommonResources.MessageProvider_Validation_Choice_EmptyAllowed : "");
            
        }
    }
}
