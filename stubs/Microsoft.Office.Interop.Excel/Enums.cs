// Stand-in for Microsoft.Office.Interop.Excel: the enums the code names, with Excel's values.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlSortOrder { xlAscending = 1, xlDescending = 2 }

    public enum XlHAlign { xlHAlignCenter = -4108 }

    public enum XlSortOn { xlSortOnValues = 0, xlSortOnCellColor = 1, xlSortOnFontColor = 2, xlSortOnIcon = 3 }

    public enum XlDVType
    {
        xlValidateInputOnly = 0, xlValidateWholeNumber = 1, xlValidateDecimal = 2, xlValidateList = 3,
        xlValidateDate = 4, xlValidateTime = 5, xlValidateTextLength = 6, xlValidateCustom = 7
    }

    public enum XlDVAlertStyle { xlValidAlertStop = 1, xlValidAlertWarning = 2, xlValidAlertInformation = 3 }

    public enum XlFormatConditionOperator
    {
        xlBetween = 1, xlNotBetween = 2, xlEqual = 3, xlNotEqual = 4,
        xlGreater = 5, xlLess = 6, xlGreaterEqual = 7, xlLessEqual = 8
    }

    public enum XlCalcMemNumberFormatType
    {
        xlNumberFormatTypeDefault = 0, xlNumberFormatTypeNumber = 1, xlNumberFormatTypePercent = 2
    }

    public enum XlAutoFilterOperator
    {
        xlAnd = 1, xlOr = 2, xlTop10Items = 3, xlBottom10Items = 4, xlTop10Percent = 5, xlBottom10Percent = 6,
        xlFilterValues = 7, xlFilterCellColor = 8, xlFilterFontColor = 9, xlFilterIcon = 10, xlFilterDynamic = 11
    }

    public enum XlSheetVisibility { xlSheetVisible = -1, xlSheetHidden = 0, xlSheetVeryHidden = 2 }

    public enum XlListObjectSourceType { xlSrcExternal = 0, xlSrcRange = 1, xlSrcXml = 2, xlSrcQuery = 3, xlSrcModel = 4 }

    public enum XlYesNoGuess { xlGuess = 0, xlYes = 1, xlNo = 2 }
}
