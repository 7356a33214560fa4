namespace Synoro.Products.Globalization.Properties {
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
                    resourceMan = new global::System.Resources.ResourceManager("Synoro.Products.Globalization.Properties.Resources", typeof(Resources).Assembly);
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
        
        internal static string TemplateLocaleEditor_MsgBox_DuplicatedName_Text {
            get {
                return ResourceManager.GetString("TemplateLocaleEditor_MsgBox_DuplicatedName_Text", resourceCulture);
            }
        }
        
        internal static string TemplateLocaleEditor_MsgBox_DuplicatedOldName_Text {
            get {
                return ResourceManager.GetString("TemplateLocaleEditor_MsgBox_DuplicatedOldName_Text", resourceCulture);
            }
        }
        
        internal static string TemplateLocaleEditor_MsgBox_EmptyName_Text {
            get {
                return ResourceManager.GetString("TemplateLocaleEditor_MsgBox_EmptyName_Text", resourceCulture);
            }
        }
        
        internal static string TemplateLocaleEditor_MsgBox_SameCoiceNames_Text {
            get {
                return ResourceManager.GetString("TemplateLocaleEditor_MsgBox_SameCoiceNames_Text", resourceCulture);
            }
        }
        
        internal static string TemplateLocaleEditor_MsgBox_SameSheetNames_Text {
            get {
                return ResourceManager.GetString("TemplateLocaleEditor_MsgBox_SameSheetNames_Text", resourceCulture);
            }
        }
        
        internal static string TemplateLocaleEditor_MsgBox_UnsavedChanges_Text {
            get {
                return ResourceManager.GetString("TemplateLocaleEditor_MsgBox_UnsavedChanges_Text", resourceCulture);
            }
        }
        
        internal static string TemplateLocaleEditor_MsgBox_UnsavedDelete_Text {
            get {
                return ResourceManager.GetString("TemplateLocaleEditor_MsgBox_UnsavedDelete_Text", resourceCulture);
            }
        }
        
        internal static string TemplateLocaleEditor_Title {
            get {
                return ResourceManager.GetString("TemplateLocaleEditor_Title", resourceCulture);
            }
        }
    }
}
