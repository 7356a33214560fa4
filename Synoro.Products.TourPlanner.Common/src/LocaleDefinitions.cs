/*
 * Loads translated UI texts from .lang files in a Languages folder beside the running assembly and
 * turns them into localized table headers. A TemplateLocale is read either by exact file name
 * (GetLocale, which the language constructor uses) or by matching the current UI culture's
 * two-letter language against each file name (GetLocaleByUI). Both lookups fall back to the held
 * CurrentLocale when no file fits, and neither stores what it loads. The header methods take an
 * optional locale and otherwise use CurrentLocale. Column headers come back as ColumnDescription
 * objects, while the configuration and output tables get plain text lists.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using Synoro.Products.Globalization;
using System.Globalization;
using Synoro.Products.TourPlanner.Model;

namespace Synoro.Products.TourPlanner.Common
{
    public class LocaleDefinitions
    {
        #region member
        /// <summary>
        /// Locale the header methods use when none is passed; it stays null after the parameterless
        /// constructor until CurrentLocale is set.
        /// </summary>
        private TemplateLocale mCurrentLocale = null;
        #endregion
        #region properties
        public TemplateLocale CurrentLocale
        {
            get { return this.mCurrentLocale; }
            set { this.mCurrentLocale = value; }
        }
        #endregion
        /// <summary>
        /// GetLocale runs while mCurrentLocale is still null, so if the folder holds no file or
        /// several files for lang, CurrentLocale ends up null.
        /// </summary>
        public LocaleDefinitions(string lang)
        {
            this.CurrentLocale = GetLocale(lang);
        }
        /// <summary>
        /// Starts without a locale, so set CurrentLocale or pass a locale to each header method
        /// before using them.
        /// </summary>
        public LocaleDefinitions()
        {
            this.CurrentLocale = null;
        }

        /// <summary>
        /// Provide the path of the assembly
        /// </summary>
        /// <returns></returns>
        public static string GetAssemblyDirectory()
        {
            // CodeBase is a file URI and UriBuilder.Path keeps its escaping, so UnescapeDataString
            // turns %20 back into a space before GetDirectoryName drops the file name.
            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            string path = Uri.UnescapeDataString(uri.Path);
            return System.IO.Path.GetDirectoryName(path);
        }

        public static string GetLanguageDirectory()
        {
            // Joins with a backslash, which gives a Windows-style path ending in \Languages.
            string directory = String.Format("{0}\\{1}", GetAssemblyDirectory(), TPConstants.LanguageFolder);
            return directory;
        }

        public TemplateLocale GetLocaleByUI()
        {
            string langDir = GetLanguageDirectory();
            // find all languages available
            string[] languages = Directory.GetFiles(langDir, "*.lang");
            // find the proper language for the UI language
            // find matching language for the user language
            CultureInfo cultureInfo = System.Globalization.CultureInfo.CurrentUICulture;
            // Lowercased so it can be compared with the lowercased language part of each file
            // name; a German UI culture gives "de".
            string systemLanguage = cultureInfo.TwoLetterISOLanguageName.ToLower();
            foreach (string file_name in languages)
            {
                FileInfo fileInfo = new FileInfo(file_name);
                // Strips the five-character ".lang" extension and lowercases it, and the next line
                // cuts at the first hyphen: "de-DE.lang" becomes "de-de" and then "de", so a
                // regional file matches on the language alone.
                string language = fileInfo.Name.Substring(0, fileInfo.Name.Length - 5).ToLower();
                language = language.IndexOf("-") == -1 ? language : language.Substring(0, language.IndexOf("-"));
                // The first match in the order that GetFiles returns wins, and the loaded locale
                // is returned without being stored in mCurrentLocale.
                if (systemLanguage == language)
                {
                    return TemplateLocale.Deserialize(file_name);
                }
            }
            // No file matched the UI language, so the current locale is returned, and it may be
            // null.
            return this.mCurrentLocale;
        }

        public TemplateLocale GetLocale(string language)
        {
            string langDir = GetLanguageDirectory();
            // find all languages available
            string[] languages = Directory.GetFiles(langDir, String.Format("{0}.lang", language));
            // The pattern is the exact file name, so there is normally zero hits or one; any other
            // count (several, if language holds wildcard characters) falls back to the current
            // locale.
            if (languages.Length != 1)
            {
                return this.mCurrentLocale;
            }
            FileInfo fileInfo = new FileInfo(languages[0]);
            // Returns the loaded locale without making it CurrentLocale, the same as
            // GetLocaleByUI.
            return TemplateLocale.Deserialize(languages[0]);
        }

        /// <summary>
        /// One choice of a selector column: Id is the underlying value and Value is its localized
        /// label.
        /// </summary>
        public class SelectorEntry
        {
            public int Id
            {
                get;
                set;
            }
            public string Value
            {
                get;
                set;
            }
            public SelectorEntry(int id, string value)
            {
                this.Id = id;
                this.Value = value;
            }
        }

        /// <summary>
        /// Describes one table column: Key names the data field, Text is the localized header and
        /// DataType is a type name such as "string", "number", "boolean", "date" or "time".
        /// </summary>
        public class ColumnDescription
        {
            public ColumnDescription(string key, string text, string dataType)
            {
                this.Key = key;
                this.Text = text;
                this.DataType = dataType;
                // Columns are plain by default, and the list starts empty so readers of
                // SelectorValues get no null.
                this.IsSelector = false;
                this.SelectorValues = new List<SelectorEntry>();
            }
            public string Key
            {
                get;
                set;
            }
            public string Text
            {
                get;
                set;
            }
            public string DataType
            {
                get;
                set;
            }
            public bool IsSelector
            {
                get;
                set;
            }
            public List<SelectorEntry> SelectorValues
            {
                get;
                set;
            }
        }

        #region Headerlist Functions called by the View
        
        public List<ColumnDescription> GetTransportersHeaderList(TemplateLocale loc = null)
        {
            // A passed locale takes precedence over CurrentLocale, and every header method opens
            // with this fallback; if both are null, the first GetValue call throws
            // NullReferenceException.
            if (loc == null)
            {
                loc = this.mCurrentLocale;
            }
            return new List<ColumnDescription> { 
                    new ColumnDescription("name", loc.GetValue(TemplateKeys.Table_Transporters_Name.ToString()), "string") ,
                    new ColumnDescription("description", loc.GetValue(TemplateKeys.Table_Transporters_Description.ToString()), "string"),
                    new ColumnDescription("capacity", loc.GetValue(TemplateKeys.Table_Transporters_Capacity.ToString()), "number") ,
                    new ColumnDescription("speed", loc.GetValue(TemplateKeys.Table_Transporters_Speed.ToString()), "number") 
                };
        }
        public List<ColumnDescription> GetLocationsHeaderList(TemplateLocale loc = null)
        {
            if (loc == null)
            {
                loc = this.mCurrentLocale;
            }
            return new List<ColumnDescription> { 
                new ColumnDescription("name",loc.GetValue(TemplateKeys.Table_Locations_Name.ToString()),"string" ), 
                new ColumnDescription("searchstring",loc.GetValue(TemplateKeys.Table_Locations_Searchstring.ToString()),"string" ) 
            };
        }

        public List<ColumnDescription> GetShipmentsHeaderList(TemplateLocale loc = null, bool forWeb = false)
        {
            if (loc == null)
            {
                loc = this.mCurrentLocale;
            }
            List<ColumnDescription> columnDescriptions = new List<ColumnDescription> { 
                    new ColumnDescription("id",loc.GetValue(TemplateKeys.Table_Shipments_ID.ToString()),"string" ), 
                    new ColumnDescription("location",loc.GetValue(TemplateKeys.Table_Shipments_Location.ToString()),"string" ) , 
                    new ColumnDescription("amount",loc.GetValue(TemplateKeys.Table_Shipments_Units.ToString()),"number" ) , 
                    // Shipment Type
                    new ColumnDescription("type",loc.GetValue(TemplateKeys.Table_Shipments_Type.ToString()),"string" ) 
                    {
                        // The ids 0 and 1 are the stored shipment type values, so they must not be
                        // renumbered when choices are added.
                        IsSelector = true,
                        SelectorValues = new List<SelectorEntry>
                        {
                            new SelectorEntry(0, loc.GetValue(TemplateKeys.Table_Shipments_Type_Pickup.ToString())),
                            new SelectorEntry(1, loc.GetValue(TemplateKeys.Table_Shipments_Type_Delivery.ToString()))
                        }
                    },
                    new ColumnDescription("isSplittable",loc.GetValue(TemplateKeys.Table_Shipments_Splittable.ToString()),"boolean" ) , 
                    new ColumnDescription("from",loc.GetValue(TemplateKeys.Table_Shipments_From.ToString()),"date" ) 
                };
            // For the web, each date column is followed by a "time" column that reuses the date's
            // header text, giving nine columns ending from, fromTime, to, toTime; otherwise there
            // are seven columns ending from, to.
            if (forWeb)
            {
                columnDescriptions.Add(new ColumnDescription("fromTime", loc.GetValue(TemplateKeys.Table_Shipments_From.ToString()), "time"));
            }
            // Appended after the optional fromTime, so the to column follows the whole from group.
            columnDescriptions.Add(new ColumnDescription("to", loc.GetValue(TemplateKeys.Table_Shipments_To.ToString()), "date"));
            if (forWeb)
            {
                columnDescriptions.Add(new ColumnDescription("toTime", loc.GetValue(TemplateKeys.Table_Shipments_To.ToString()), "time"));
            }
            return columnDescriptions;
        }
        public List<string> GetConfigurationRowHeaderList(TemplateLocale loc = null)
        {
            if (loc == null)
            {
                loc = this.mCurrentLocale;
            }
            // Plain texts rather than ColumnDescription: seven row labels for the configuration
            // table, from depot to maximum tour duration.
            return new List<string> { 
                  loc.GetValue(TemplateKeys.Table_Configuration_Depot.ToString()),
                  loc.GetValue(TemplateKeys.Table_Configuration_DayStart.ToString()),
                  loc.GetValue(TemplateKeys.Table_Configuration_DayEnd.ToString()),
                  loc.GetValue(TemplateKeys.Table_Configuration_HandlingTime.ToString()),
                  loc.GetValue(TemplateKeys.Table_Configuration_DepotTime.ToString()),
                  loc.GetValue(TemplateKeys.Table_Configuration_OvernightAllowed.ToString()),
                  loc.GetValue(TemplateKeys.Table_Configuration_MaxTourDuration.ToString())
        };
        }
        public List<string> GetConfigurationHeaderList(TemplateLocale loc = null)
        {
            if (loc == null)
            {
                loc = this.mCurrentLocale;
            }
            // Two headers, one for the setting name column and one for its value column.
            return new List<string> { 
              loc.GetValue(TemplateKeys.Table_Configuration_Name.ToString()),  
              loc.GetValue(TemplateKeys.Table_Configuration_Value.ToString()) };
        }
        public List<string> GetOutputErrorsHeaderList(TemplateLocale loc = null)
        {
            if (loc == null)
            {
                loc = this.mCurrentLocale;
            }
            // Three headers: tour, error type, and whether the error is resolvable.
            return new List<string> { 
                  loc.GetValue(TemplateKeys.Table_Errors_Tour.ToString()),
                  loc.GetValue(TemplateKeys.Table_Errors_ErrorType.ToString()),
                  loc.GetValue(TemplateKeys.Table_Errors_Resolvable.ToString()) };
        }
        public List<string> GetOutputHeaderList(TemplateLocale loc = null)
        {
            if (loc == null)
            {
                loc = this.mCurrentLocale;
            }
            // Six headers, one per output column, running from tour to arrival time.
            return new List<string> { 
                  loc.GetValue(TemplateKeys.Table_Output_Tour.ToString()),
                  loc.GetValue(TemplateKeys.Table_Output_Transporter.ToString()),
                  loc.GetValue(TemplateKeys.Table_Output_Shipment.ToString()),
                  loc.GetValue(TemplateKeys.Table_Output_Units.ToString()),
                  loc.GetValue(TemplateKeys.Table_Output_DeliveryStart.ToString()),
                  loc.GetValue(TemplateKeys.Table_Output_ArrivalTime.ToString()) };
        }
        #endregion
    }

}
