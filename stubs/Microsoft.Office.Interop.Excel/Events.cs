// Stand-in for Microsoft.Office.Interop.Excel: what an add-in uses beside the cells. The events
// Excel raises: cell writes raise the sheet's Change and selecting raises SelectionChange; the
// workbook events are raised by activating, and WorkbookOpen by the host once it has opened one;
// nothing closes a workbook here. The workbook's window and protection (not kept), and the range members
// that delete cells and clear filters; values written right below a table extend it, as in Excel.
namespace Microsoft.Office.Interop.Excel
{
    public delegate void DocEvents_ChangeEventHandler(Range Target);
    public delegate void DocEvents_SelectionChangeEventHandler(Range Target);
    public delegate void WorkbookEvents_SheetActivateEventHandler(object Sh);
    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookDeactivateEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);

    /// <summary>The events of a worksheet.</summary>
    public interface DocEvents_Event
    {
        event DocEvents_ChangeEventHandler Change;
        event DocEvents_SelectionChangeEventHandler SelectionChange;
    }

    public partial class Worksheet : DocEvents_Event
    {
        public event DocEvents_ChangeEventHandler Change;
        public event DocEvents_SelectionChangeEventHandler SelectionChange;

        /// <summary>
        /// Excel's table auto-expansion: values written from the row right below a table, within
        /// its columns, join the table as new rows.
        /// </summary>
        internal void ExpandTables(Range written)
        {
            foreach (ListObject table in ListObjects)
            {
                if (written.Row == table.Top + table.BodyRows + 1 && written.Column >= table.Left
                    && written.Column + written.ColumnsCount <= table.Left + table.Width)
                    table.BodyRows += written.RowsCount;
            }
        }

        internal void OnChange(Range target)
        {
            if (Change != null)
                Change(target);
        }

        internal void OnSelectionChange(Range target)
        {
            if (SelectionChange != null)
                SelectionChange(target);
        }
    }

    public partial class Workbook
    {
        private Window mWindow;

        public event WorkbookEvents_SheetActivateEventHandler SheetActivate;

        internal Window Window { get { return mWindow ?? (mWindow = new Window()); } }

        public void Protect(object Password = null, object Structure = null, object Windows = null)
        {
        }

        public void Unprotect(object Password = null)
        {
        }

        internal void OnSheetActivate(Worksheet sheet)
        {
            if (SheetActivate != null)
                SheetActivate(sheet);
        }
    }

    public partial class Application
    {
        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        public event AppEvents_WorkbookDeactivateEventHandler WorkbookDeactivate;
        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;

        /// <summary>Raises WorkbookOpen, as Excel does once it has opened a workbook.</summary>
        public void OnWorkbookOpen(Workbook wb)
        {
            if (WorkbookOpen != null)
                WorkbookOpen(wb);
        }

        internal void OnWorkbookActivate(Workbook previous, Workbook wb)
        {
            if (previous == wb)
                return;
            if (previous != null && WorkbookDeactivate != null)
                WorkbookDeactivate(previous);
            if (wb != null && WorkbookActivate != null)
                WorkbookActivate(wb);
        }
    }

    /// <summary>The window a workbook is shown in.</summary>
    public class Window
    {
        internal Window()
        {
        }
    }

    public partial class Range
    {
        public object Style { get { return GetFormat("Style") ?? "Normal"; } set { SetFormat("Style", value); } }

        /// <summary>No filter is kept, so there is none to set or clear: the whole table stays visible.</summary>
        public object AutoFilter(object Field = null, object Criteria1 = null, XlAutoFilterOperator Operator = XlAutoFilterOperator.xlAnd,
            object Criteria2 = null, object VisibleDropDown = null)
        {
            return true;
        }

        /// <summary>Removes the cells; the cells below move up, and a table holding them loses those rows.</summary>
        public object Delete(object Shift = null)
        {
            Clear();
            foreach (ListObject table in Worksheet.ListObjects)
            {
                int first = System.Math.Max(Row, table.Top + 1), last = System.Math.Min(Row + RowsCount - 1, table.Top + table.BodyRows);
                if (last >= first && Column <= table.Left && Column + ColumnsCount >= table.Left + table.Width)
                    table.BodyRows -= last - first + 1;
            }
            Worksheet.ShiftRows(Row + RowsCount, Column, Column + ColumnsCount - 1, -RowsCount);
            return true;
        }
    }
}
