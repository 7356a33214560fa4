/*
 * Checks the values already in Excel cells against number, time, date and allowed-text rules, and
 * installs Excel's own data validation rules on ranges. The Validate methods walk every cell of a
 * range, parse its Value2 and report each failure through ShowError; the number, time and date
 * checks also clear the bad cell and set a number format. The Add methods delete any existing rule
 * on the range before adding one with an error title and message, most of them built by
 * MessageProvider from the same arguments as the matching Validate method. ShowError is a
 * replaceable delegate shared by all the Validate methods.
 */
namespace Synoro.Products.Common.Util {
    using System;
    using Synoro.Products.Common.Properties;
    using Microsoft.Office.Interop.Excel;
    using System.Windows;

    /// <summary>
    /// Holds no state except the ShowError delegate; every method works only on the Range it is
    /// given and returns nothing, so problems surface only through ShowError or Excel's own alert.
    /// </summary>
    public static class RangeValidation {
        /// <summary>
        /// Shows a validation error (message, title). A method of its own, so the rules run where
        /// WPF cannot be loaded as long as no error is shown.
        /// </summary>
        internal static Action<string, string> ShowError = (message, title) => MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);

        /// <summary>
        /// Validates the number value.
        /// The range parameter can be a single cell or a range.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <param name="nt">The number type.</param>
        /// <param name="greaterThan">if set to <c>true</c> the value will be validated to be greater than min value otherwise it will be greater or equal to min value.</param>
        /// <param name="minValue">The min value.</param>
        /// <param name="lessThan">if set to <c>true</c> the value will be validated to be less than max value otherwise it will be less or equal to max value.</param>
        /// <param name="maxValue">The max value.</param>
        public static void ValidateNumberValue(Range range, NumberType nt, bool greaterThan, decimal minValue, bool lessThan = false, decimal maxValue = Decimal.MaxValue) {
            // Goes row by row and then through each cell of that row, so cells are checked in
            // row-major order and each bad cell raises its own message; a single cell is one row
            // with one column.
            foreach (var ccell in range.Rows) {
                foreach (var cell in (ccell as Range).Columns) {
                    var r = cell as Range;
                    // Empty cells have a null Value2 and are skipped, so blanks always pass.
                    if (r.Value2 != null) {
                        var isOk = false;
                        // isOk starts false, so a number type not handled by a case below counts
                        // as invalid.
                        switch (nt) {
                            case Util.NumberType.Percent:
                                var mop = new MathOperations<double>();
                                double ddVal;
                                var valOk = Double.TryParse(r.Value2.ToString(), out ddVal);
                                // The cell holds a fraction, so it is scaled by 100 before the
                                // compare: 0.25 becomes 25, which passes min 0 and max 100.
                                // Decimal.MaxValue is the no-upper-bound default and maps to
                                // Double.MaxValue. A parse failure skips CheckWithin and gives
                                // false. greaterThan and lessThan choose strict or inclusive
                                // compares.
                                var r2 = (!valOk) ? valOk : mop.CheckWithin(ddVal * 100, (double) minValue, (maxValue == Decimal.MaxValue ? Double.MaxValue : (double)maxValue), (greaterThan ? mop.GreaterThan : (DGCompareOp<double>)mop.GreaterEqualThan), (lessThan ? mop.LowerThan : (DGCompareOp<double>)mop.LowerEqualThan));
                                isOk = r2;
                                // The format is applied whether or not the value passed, before
                                // any clearing below.
                                r.NumberFormat = "0.00%";
                                break;
                            case Util.NumberType.Integer:
                                var mopi = new MathOperations<int>();
                                int iVal;
                                // Value2 of a numeric cell is a double, so 3 parses but 3.5 does
                                // not and is rejected as not whole.
                                valOk = Int32.TryParse(r.Value2.ToString(), out iVal);
                                // Decimal.MaxValue maps to Int32.MaxValue because the int cast of
                                // it would throw OverflowException; other bounds are cast with
                                // truncation, so a minValue of 0.5 becomes 0.
                                r2 = (!valOk) ? valOk : mopi.CheckWithin((int)iVal, (int)minValue, (maxValue == Decimal.MaxValue ? Int32.MaxValue : (int)maxValue), (greaterThan ? mopi.GreaterThan : (DGCompareOp<int>)mopi.GreaterEqualThan), (lessThan ? mopi.LowerThan : (DGCompareOp<int>)mopi.LowerEqualThan));
                                isOk = r2;
                                r.NumberFormat = XlCalcMemNumberFormatType.xlNumberFormatTypeDefault;
                                break;
                            case Util.NumberType.Double:
                                var mopd = new MathOperations<double>();
                                double ddValD;
                                valOk = Double.TryParse(r.Value2.ToString(), out ddValD);
                                // Same test as the percent case but without scaling, so 0.25 is
                                // compared as 0.25.
                                r2 = (!valOk) ? valOk : mopd.CheckWithin(ddValD, (double)minValue, (maxValue == Decimal.MaxValue ? Double.MaxValue : (double)maxValue), (greaterThan ? mopd.GreaterThan : (DGCompareOp<double>)mopd.GreaterEqualThan), (lessThan ? mopd.LowerThan : (DGCompareOp<double>)mopd.LowerEqualThan));
                                isOk = r2;
                                r.NumberFormat = "0.00";
                                break;
                        }
                        if (!isOk) {
                            // The message comes from the same arguments that AddNumberValidation
                            // passes, so both paths word the error alike.
                            ShowError(MessageProvider.GetValidationErrorMessage(nt, greaterThan, minValue, lessThan, maxValue), Properties.CommonResources.MessageProvider_Validation_InvalidNumber);
                            // Only the failing cell is cleared, after the message has been shown.
                            r.Value2 = "";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Excel stores a time of day as a fraction of a day, which is what this method reads from
        /// each cell.
        /// </summary>
        public static void ValidateTimeValue(Range range, string format, string xlFormat, bool useSeconds) {
            foreach (var ccell in range.Rows) {
                foreach (var cell in (ccell as Range).Columns) {
                    var r = cell as Range;

                    if (r.Value2 != null) {
                        double ddVal;
                        var valOk = Double.TryParse(r.Value2.ToString(), out ddVal);
                        if (valOk) {
                            // Subtracting the OLE base date turns the serial into a TimeSpan: 0.5
                            // gives 12:00:00. A value above 1.0 contains whole days, so TotalHours
                            // exceeds 24 and the value fails, while exactly 1.0 (24:00) passes.
                            var time = DateTime.FromOADate(ddVal) - new DateTime(1899, 12, 30);
                            valOk &= time.Milliseconds == 0 && time.TotalHours <= 24;
                            if (valOk && !useSeconds) {
                                // Without seconds, 0.5 plus 1/86400 (12:00:01) fails here.
                                valOk &= time.Seconds == 0;
                            }
                        }
                        if (!valOk) {
                            ShowError(String.Format(Properties.CommonResources.MessageProvider_Validation_Time_Message, format), CommonResources.MessageProvider_Validation_InvalidTime);
                            r.Value2 = "";
                        }

                        // The format is set on the whole range, not just this cell, and is set
                        // again for each non-empty cell.
                        range.NumberFormat = xlFormat;
                    }
                }
            }
        }

        /// <summary>
        /// Reads each cell as an OLE date serial, rounds it to whole seconds and checks the
        /// optional bounds.
        /// </summary>
        public static void ValidateDateValues(Range range, string format, string xlFormat, DateTime? minValue = null, DateTime? maxValue = null) {
            foreach (var ccell in range.Rows) {
                foreach (var cell in (ccell as Range).Columns) {
                    var r = cell as Range;

                    if (r.Value2 != null) {
                        double ddVal;
                        var valOk = Double.TryParse(r.Value2.ToString(), out ddVal);
                        if (valOk) {
                            var dt = DateTime.FromOADate(ddVal);
                            // Rounds to the nearest second: .600 moves up to the next second, .300
                            // is dropped, and exactly 500 rounds up.
                            var nSecs = dt.Millisecond;
                            if (nSecs != 0) {
                                if (nSecs >= 500) {
                                    dt = dt.AddMilliseconds(1000 - dt.Millisecond);
                                }
                                else {
                                    dt = dt.AddMilliseconds(-dt.Millisecond);
                                }
                            }
                            // Both bounds are inclusive, and a null bound means no limit on that
                            // side.
                            if (valOk && minValue != null) {
                                valOk &= dt >= minValue;
                            }
                            if (valOk && maxValue != null) {
                                valOk &= dt <= maxValue;
                            }
                        }
                        if (!valOk) {
                            ShowError(MessageProvider.GetValidationErrorMessage(format, minValue, maxValue), CommonResources.MessageProvider_Validation_InvalidDate);
                            // As in the time check, only this cell is cleared, not the whole
                            // range.
                            r.Value2 = "";
                        }
                        // As in the time check, the format goes to the whole range.
                        range.NumberFormat = xlFormat;
                    }
                }
            }
        }

        /// <summary>
        /// Only reports; unlike the other checks it neither clears the bad cell nor sets a format.
        /// </summary>
        public static void ValidateStringValues(Range range, string[] allowedValues, bool lowerCasedAllowed, bool emptyValueAllowed) {
            // The message depends only on the list and the empty flag, so it is built once, before
            // the loop.
            var msg = MessageProvider.GetValidationErrorMessage(allowedValues, emptyValueAllowed);
            foreach (var ccell in range.Rows) {
                foreach (var cell in (ccell as Range).Columns) {
                    var r = cell as Range;
                    if (r.Value2 != null) {
                        var val = r.Value2.ToString();
                        var found = false;
                        foreach (var allowedVal in allowedValues) {
                            // string.Equals here is an exact, case-sensitive compare: with "Yes"
                            // allowed and lowerCasedAllowed set, "Yes" and "yes" pass but "YES"
                            // does not.
                            if (val.Equals(allowedVal) || (lowerCasedAllowed && val.Equals(allowedVal.ToLowerInvariant()))) {
                                found = true;
                                break;
                            }
                        }
                        // Only whitespace text reaches this test, since truly empty cells were
                        // skipped at the null check.
                        if (!found & emptyValueAllowed) {
                            found = String.IsNullOrWhiteSpace(val);
                        }
                        if (!found) {
                            ShowError(msg, CommonResources.MessageProvider_Validation_InvalidValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces any rule with an Excel time rule whose lower bound is the default DateTime;
        /// blank cells are ignored and a stop alert blocks bad entries.
        /// </summary>
        public static void AddTimeValidation(Range range, string format) {
            range.Validation.Delete();
            range.Validation.Add(XlDVType.xlValidateTime,
                                 XlDVAlertStyle.xlValidAlertStop,
                                 XlFormatConditionOperator.xlGreaterEqual, new DateTime(), Type.Missing);
            range.Validation.IgnoreBlank = true;
            range.Validation.InCellDropdown = false;
            range.Validation.ErrorTitle = CommonResources.MessageProvider_Validation_InvalidTime;
            range.Validation.ErrorMessage = String.Format(Properties.CommonResources.MessageProvider_Validation_Time_Message, "Please enter time in the format {0}.", format);
            range.Validation.ShowError = true;
        }

        public static void AddDateValidation(Range range, string format, DateTime? minDate = null, DateTime? maxDate = null) {
            range.Validation.Delete();
            // A missing minDate falls back to 1900-01-01, and a missing maxDate is passed as
            // Type.Missing.
            range.Validation.Add(XlDVType.xlValidateDate,
                                 XlDVAlertStyle.xlValidAlertStop,
                                 XlFormatConditionOperator.xlGreaterEqual, (minDate != null?minDate.Value:new DateTime(1900,1,1)), (maxDate != null?maxDate.Value:Type.Missing));
            range.Validation.IgnoreBlank = true;
            range.Validation.InCellDropdown = false;
            range.Validation.ErrorTitle = CommonResources.MessageProvider_Validation_InvalidDate;
            // Uses the same message as ValidateDateValues, so typed and checked entries give the
            // same text.
            range.Validation.ErrorMessage = MessageProvider.GetValidationErrorMessage(format, minDate, maxDate);
            range.Validation.ShowError = true;
        }

        /// <summary>
        /// Builds an Excel list rule from the allowed values, adding the lower-cased form of each
        /// when asked.
        /// </summary>
        public static void AddStringValuesValidation(Range range, string[] allowedValues, bool lowerCasedAllowed, bool emptyValueAllowed) {
            var lstVals = new System.Collections.Generic.List<string>();
            foreach (var val in allowedValues) {
                lstVals.Add(val);
                if (lowerCasedAllowed) {
                    lstVals.Add(val.ToLowerInvariant());
                }
            }
            // Joined with the current culture's list separator: {"Yes","No"} with
            // lowerCasedAllowed and a ";" separator gives "Yes;yes;No;no".
            var lstAO = String.Join(System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator, lstVals.ToArray());
            range.Validation.Delete();
            range.Validation.Add(XlDVType.xlValidateList,
                                 XlDVAlertStyle.xlValidAlertStop,
                                 XlFormatConditionOperator.xlBetween, lstAO, Type.Missing);
            // Blank cells are accepted only when emptyValueAllowed is set, and the drop-down
            // offers the joined list.
            range.Validation.IgnoreBlank = emptyValueAllowed;
            range.Validation.InCellDropdown = true;
            range.Validation.ErrorTitle = CommonResources.MessageProvider_Validation_InvalidValue;
            range.Validation.ErrorMessage = MessageProvider.GetValidationErrorMessage(allowedValues, emptyValueAllowed);
            range.Validation.ShowError = true;
        }

        /// <summary>
        /// Adds the number validation.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <param name="nt">The number type.</param>
        /// <param name="greaterThan">if set to <c>true</c> the value will be validated to be greater than min value otherwise it will be greater or equal to min value.</param>
        /// <param name="minValue">The min value.</param>
        /// <param name="lessThan">Used for the error message.</param>
        /// <param name="maxValue">The max value used for the error message.</param>
        public static void AddNumberValidation(Range range, NumberType nt, bool greaterThan, decimal minValue, bool lessThan = false, decimal maxValue = Decimal.MaxValue) {
            // Any existing rule is removed before the try, so if adding the new one fails the
            // range is left with no validation.
            RemoveValidation(range);
            try {
                // Integer maps to a whole-number rule; every other type gets a decimal rule.
                var nttype = nt == NumberType.Integer ? XlDVType.xlValidateWholeNumber : XlDVType.xlValidateDecimal;
                // Only the lower bound goes into the rule; lessThan and maxValue are used just for
                // the error message.
                var condOp = greaterThan ? XlFormatConditionOperator.xlGreater : XlFormatConditionOperator.xlGreaterEqual;
                range.Validation.Add(nttype,
                                     XlDVAlertStyle.xlValidAlertStop,
                                     condOp, minValue, Type.Missing);
                range.Validation.IgnoreBlank = true;
                range.Validation.ErrorTitle = CommonResources.MessageProvider_Validation_InvalidNumber;
                range.Validation.ErrorMessage = MessageProvider.GetValidationErrorMessage(nt, greaterThan, minValue, lessThan, maxValue);
                range.Validation.ShowError = true;
            }
            catch (Exception) {

            }
        }

        /// <summary>
        /// AddNumberValidation calls this, while the other Add methods call Validation.Delete
        /// directly.
        /// </summary>
        public static void RemoveValidation(Range range) {
            range.Validation.Delete();
        }
    }
}
