// Stand-in for the Office core interop assembly (office.dll): the connected add-ins list, the
// language settings and the enums the code names.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.Office.Core
{
    /// <summary>An add-in registered with the host.</summary>
    public class COMAddIn
    {
        public string Description { get; set; }
        public string ProgId { get; set; }
        public bool Connect { get; set; }
        public object Object { get; set; }
    }

    /// <summary>The host's add-ins.</summary>
    public class COMAddIns : IEnumerable
    {
        private readonly List<COMAddIn> mItems = new List<COMAddIn>();

        public int Count { get { return mItems.Count; } }

        public void Add(COMAddIn addIn)
        {
            mItems.Add(addIn);
        }

        public IEnumerator GetEnumerator()
        {
            return mItems.GetEnumerator();
        }
    }

    public enum MsoAppLanguageID
    {
        msoLanguageIDInstall = 1,
        msoLanguageIDUI = 2,
        msoLanguageIDHelp = 3,
        msoLanguageIDExeMode = 4,
        msoLanguageIDUIPrevious = 5
    }

    /// <summary>The host's languages: all are the culture this process runs in.</summary>
    public class LanguageSettings
    {
        public int this[MsoAppLanguageID id]
        {
            get { return get_LanguageID(id); }
        }

        public int get_LanguageID(MsoAppLanguageID id)
        {
            return CultureInfo.CurrentUICulture.LCID;
        }
    }
}
