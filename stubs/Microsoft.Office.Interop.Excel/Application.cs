// Stand-in for Microsoft.Office.Interop.Excel: the application with its workbooks, held in memory.
// Excel itself is not here; a new Application starts with no workbook.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public partial class Application
    {
        public Application()
        {
            Workbooks = new Workbooks(this);
            LanguageSettings = new LanguageSettings();
            COMAddIns = new COMAddIns();
            ScreenUpdating = true;
        }

        public Workbooks Workbooks { get; private set; }
        public Workbook ActiveWorkbook { get; internal set; }
        public object ActiveSheet { get { return ActiveWorkbook == null ? null : ActiveWorkbook.ActiveSheet; } }
        public dynamic Selection { get; internal set; }
        public bool ScreenUpdating { get; set; }
        public bool Interactive { get; set; } = true;
        public Window ActiveWindow { get { return ActiveWorkbook == null ? null : ActiveWorkbook.Window; } }
        public LanguageSettings LanguageSettings { get; private set; }
        public COMAddIns COMAddIns { get; private set; }

        /// <summary>The cells two to thirty ranges share, or null when they share none.</summary>
        public Range Intersect(Range Arg1, Range Arg2, object Arg3 = null, object Arg4 = null, object Arg5 = null,
            object Arg6 = null, object Arg7 = null, object Arg8 = null, object Arg9 = null, object Arg10 = null,
            object Arg11 = null, object Arg12 = null, object Arg13 = null, object Arg14 = null, object Arg15 = null,
            object Arg16 = null, object Arg17 = null, object Arg18 = null, object Arg19 = null, object Arg20 = null,
            object Arg21 = null, object Arg22 = null, object Arg23 = null, object Arg24 = null, object Arg25 = null,
            object Arg26 = null, object Arg27 = null, object Arg28 = null, object Arg29 = null, object Arg30 = null)
        {
            var res = Arg1.Intersect(Arg2);
            foreach (var arg in new[] { Arg3, Arg4, Arg5, Arg6, Arg7, Arg8, Arg9, Arg10, Arg11, Arg12, Arg13, Arg14, Arg15,
                Arg16, Arg17, Arg18, Arg19, Arg20, Arg21, Arg22, Arg23, Arg24, Arg25, Arg26, Arg27, Arg28, Arg29, Arg30 })
            {
                var r = arg as Range;
                if (res != null && r != null)
                    res = res.Intersect(r);
            }
            return res;
        }
    }

    public class Workbooks
    {
        private readonly List<Workbook> mItems = new List<Workbook>();
        private readonly Application mApp;

        internal Workbooks(Application app)
        {
            mApp = app;
        }

        /// <summary>A new workbook with one sheet; it becomes the active one.</summary>
        public Workbook Add(object Template = null)
        {
            var wb = new Workbook(mApp, "Book" + (mItems.Count + 1));
            mItems.Add(wb);
            wb.Worksheets.Add();
            mApp.ActiveWorkbook = wb;
            return wb;
        }
    }

    public partial class Workbook
    {
        internal Workbook(Application app, string name)
        {
            Application = app;
            Name = name;
            Worksheets = new Sheets(this);
        }

        public Application Application { get; private set; }
        public string Name { get; set; }
        public Sheets Worksheets { get; private set; }
        public object ActiveSheet { get; internal set; }

        public void Activate()
        {
            Workbook previous = Application.ActiveWorkbook;
            Application.ActiveWorkbook = this;
            Application.OnWorkbookActivate(previous, this);
        }
    }

    public class Sheets : IEnumerable
    {
        private readonly List<Worksheet> mItems = new List<Worksheet>();
        private readonly Workbook mBook;
        private int mCreated;

        internal Sheets(Workbook book)
        {
            mBook = book;
        }

        /// <summary>A sheet by its 1-based position or its name.</summary>
        public object this[object index]
        {
            // A name not found gives null here, where Excel raises an error; names are matched
            // case-sensitively here, while Excel ignores case.
            get { return index is string ? mItems.Find(s => s.Name == (string)index) : mItems[Convert.ToInt32(index) - 1]; }
        }

        /// <summary>Adds a sheet before Before, after After, or else before the active sheet; it becomes active.</summary>
        public object Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            // Count and Type are ignored, so one worksheet is added, where Excel adds Count
            // sheets.
            var sheet = new Worksheet(mBook, "Sheet" + (++mCreated));
            int pos = mItems.Count;
            if (Before is Worksheet)
                pos = mItems.IndexOf((Worksheet)Before);
            else if (After is Worksheet)
                pos = mItems.IndexOf((Worksheet)After) + 1;
            else if (mBook.ActiveSheet is Worksheet)
                pos = mItems.IndexOf((Worksheet)mBook.ActiveSheet);
            mItems.Insert(pos, sheet);
            mBook.ActiveSheet = sheet;
            return sheet;
        }

        public IEnumerator GetEnumerator()
        {
            return mItems.ToArray().GetEnumerator();
        }
    }
}
