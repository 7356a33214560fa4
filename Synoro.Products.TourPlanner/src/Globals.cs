using System;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Microsoft.Office.Tools.Excel;
using Excel = Microsoft.Office.Interop.Excel;

namespace Synoro.Products.TourPlanner
{
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
    sealed class Globals
    {
        #region Globals class member variables
        static ThisAddIn _ThisAddIn;
        
        static ApplicationFactory _factory;
        #endregion

        private Globals()
        {
        }

        #region Globals class properties

        internal static ThisAddIn ThisAddIn
        {
          get { return _ThisAddIn; }
          set
          {
            if (_ThisAddIn == null)
              _ThisAddIn = value;
            else
              throw new System.NotSupportedException();
          }
        }

        internal static ApplicationFactory Factory
        {
          get { return Globals._factory; }
          set
          {
            if (Globals._factory == null)
              Globals._factory = value;
            else
              throw new System.NotSupportedException();
          }
        }
        static ThisRibbonCollection _ThisRibbonCollection;

        internal static ThisRibbonCollection Ribbons
        {
            get
            {
                if (_ThisRibbonCollection == null)
                    _ThisRibbonCollection = new ThisRibbonCollection(_factory.GetRibbonFactory());
                return _ThisRibbonCollection;
            }
        }
        #endregion
    }

    /// <summary>
    /// The add-in's designer ribbons. It has none: its ribbon is TPRibbon, made from XML.
    /// </summary>
    internal sealed class ThisRibbonCollection
    {
        internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory)
        {
        }
    }
}
