namespace Synoro.Products.TourPlanner.Common.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Synoro.Products.TourPlanner.Common.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Error_InvalidColumnName {
            get {
                return ResourceManager.GetString("Error_InvalidColumnName", resourceCulture);
            }
        }
        
        internal static string Error_InvalidNrColumns {
            get {
                return ResourceManager.GetString("Error_InvalidNrColumns", resourceCulture);
            }
        }
        
        internal static string Error_InvalidNrRows {
            get {
                return ResourceManager.GetString("Error_InvalidNrRows", resourceCulture);
            }
        }
        
        internal static string Error_InvalidRowName {
            get {
                return ResourceManager.GetString("Error_InvalidRowName", resourceCulture);
            }
        }
        
        internal static string Error_LanguageNotFound {
            get {
                return ResourceManager.GetString("Error_LanguageNotFound", resourceCulture);
            }
        }
        
        internal static string Error_LocaleSheetMissing {
            get {
                return ResourceManager.GetString("Error_LocaleSheetMissing", resourceCulture);
            }
        }
        
        internal static string Error_LocaleStringMissing {
            get {
                return ResourceManager.GetString("Error_LocaleStringMissing", resourceCulture);
            }
        }
        
        internal static string Error_NoLanguagesMatch {
            get {
                return ResourceManager.GetString("Error_NoLanguagesMatch", resourceCulture);
            }
        }
    }
}
