// Stand-in for Microsoft.Office.Interop.Excel: the enums the code names, with the members it names.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Members here count from 0; Excel's differ: xlAscending is 1.
    /// </summary>
    public enum XlSortOrder { xlAscending, xlDescending }

    public enum XlHAlign { xlHAlignCenter }

    public enum XlSortOn { xlSortOnValues }

    public enum XlDVType { xlValidateWholeNumber, xlValidateDecimal, xlValidateList, xlValidateDate, xlValidateTime }

    public enum XlDVAlertStyle { xlValidAlertStop }

    public enum XlFormatConditionOperator { xlBetween, xlGreater, xlGreaterEqual }

    public enum XlCalcMemNumberFormatType { xlNumberFormatTypeDefault }

    public enum XlAutoFilterOperator { xlAnd }

    public enum XlSheetVisibility { xlSheetVisible, xlSheetVeryHidden }

    public enum XlListObjectSourceType { xlSrcRange }
}
