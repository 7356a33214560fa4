// Stand-in for Excel as the add-in's host program. At start it does what Excel and VSTO do and no
// more: it creates Excel's application, makes the add-in through VSTO's factory with a service
// provider that hands out that application, loads it, and reads the ribbon's states through the
// callbacks its markup names. Main then opens a new, empty workbook and prints the ribbon's state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Synoro.Products.TourPlanner;

namespace ExcelHost
{
    public class Host : IServiceProvider
    {
        public readonly Application Excel = new Application();
        public readonly ThisAddIn AddIn;
        public readonly IRibbonExtensibility Ribbon;

        public Host()
        {
            AddIn = new ThisAddIn(new Microsoft.Office.Tools.Excel.ApplicationFactory(), this);
            Ribbon = AddIn.Load();
        }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(Application) ? Excel : null;
        }

        /// <summary>
        /// The ribbon's tab and buttons by id, each with what its getVisible or getEnabled
        /// callback answers, called by name as Office calls them.
        /// </summary>
        public Dictionary<string, bool> RibbonStates()
        {
            XDocument markup = XDocument.Load(typeof(ThisAddIn).Assembly.GetManifestResourceStream("Synoro.Products.TourPlanner.TPRibbon.xml"));
            var states = new Dictionary<string, bool>();
            foreach (XElement control in markup.Descendants())
            {
                XAttribute callback = control.Attribute("getVisible") ?? control.Attribute("getEnabled");
                if (callback == null)
                    continue;
                var id = new Control { Id = (string)control.Attribute("id") ?? ((string)control.Attribute("idQ")).Split(':')[1] };
                states[id.Id] = (bool)Ribbon.GetType().GetMethod(callback.Value).Invoke(Ribbon, new object[] { id });
            }
            return states;
        }

        private class Control : IRibbonControl
        {
            public string Id { get; set; }
        }

        static void Main()
        {
            Host host = new Host();
            host.Excel.Workbooks.Add();
            foreach (KeyValuePair<string, bool> state in host.RibbonStates())
                Console.WriteLine(state.Key + (state.Key.StartsWith("rx") ? (state.Value ? ": visible" : ": hidden") : (state.Value ? ": enabled" : ": disabled")));
        }
    }
}
