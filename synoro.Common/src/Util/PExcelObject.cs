using System;
using System.Globalization;
using System.Reflection;

namespace Synoro.Products.Common.Util
{
    /// <summary>
    /// Represents the bidding to Excel object function
    /// </summary>
    public class PExcelObject
    {
        /// <summary>
        /// The officeObject which is represented by this class
        /// </summary>
        private object officeObject;

        /// <summary>
        /// Type of the officeObject
        /// </summary>
        private Type type;

        /// <summary> Sets up the culture </summary>
        /// <param name="app">The app.</param>
        public static void SetUpCulture(Microsoft.Office.Interop.Excel.Application app)
        {
            // The culture comes from Excel's user-interface language, so late-bound calls convert
            // arguments the way that Excel version expects.
            CultureInfo = new CultureInfo(app.LanguageSettings[Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI]);
        }

        /// <summary> Culture information </summary>
        public static CultureInfo CultureInfo;

        /// <summary>
        /// Creates a new instance of the PExcelObject class.
        /// </summary>
        /// <param name="officeObject"></param>
        public PExcelObject(object officeObject)
        {
            // Construction requires SetUpCulture to have run first, since every call passes this
            // culture.
            if (CultureInfo == null)
                throw new Exception("SetUpCulture has not been called");

            this.officeObject = officeObject;
            // The runtime type is kept so members are resolved by name through late binding.
            this.type = officeObject.GetType();
        }

        /// <summary>
        /// Invokes the specified method.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns></returns>
        public object Invoke(string method, params object[] parameters)
        {
            // Members are resolved by name at run time; a wrong name or parameter list fails only
            // when called.
            return type.InvokeMember(method, BindingFlags.InvokeMethod, null, officeObject, parameters, CultureInfo);
        }

        /// <summary>
        /// Indexer declaration
        /// </summary>
        public object this[string name]
        {
            get
            {
                // Reads a property by name, using the same culture as method calls.
                return type.InvokeMember(name, BindingFlags.GetProperty, null, officeObject, null, CultureInfo);
            }

            set
            {
                type.InvokeMember(name, BindingFlags.SetProperty, null, officeObject, new object[] { value }, CultureInfo);
            }
        }
    }
}
