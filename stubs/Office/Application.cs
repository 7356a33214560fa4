// Stand-in for the Office core interop assembly (office.dll): the host's add-ins list (empty here:
// no other add-in is loaded), the language settings and the enum the code names.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.Office.Core
{
    /// <summary>An add-in registered with the host.</summary>
    public class COMAddIn
    {
        public string Description { get; set; }
        public bool Connect { get; set; }
    }

    /// <summary>The host's add-ins.</summary>
    public class COMAddIns : IEnumerable
    {
        private readonly List<COMAddIn> mItems = new List<COMAddIn>();

        public IEnumerator GetEnumerator()
        {
            return mItems.GetEnumerator();
        }
    }

    public enum MsoAppLanguageID
    {
        msoLanguageIDUI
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
