namespace Synoro.Products.TourPlanner.MapVisualization.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Synoro.Products.TourPlanner.MapVisualization.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string EmptyReturn_Text {
            get {
                return ResourceManager.GetString("EmptyReturn_Text", resourceCulture);
            }
        }
        
        public static string GISCore_Error_AddressEmpty {
            get {
                return ResourceManager.GetString("GISCore_Error_AddressEmpty", resourceCulture);
            }
        }
        
        public static string GISCore_Error_AddressNotFound {
            get {
                return ResourceManager.GetString("GISCore_Error_AddressNotFound", resourceCulture);
            }
        }
        
        public static string GISCore_Error_BadKey {
            get {
                return ResourceManager.GetString("GISCore_Error_BadKey", resourceCulture);
            }
        }
        
        public static string GISCore_Error_GeoLocationInvalid {
            get {
                return ResourceManager.GetString("GISCore_Error_GeoLocationInvalid", resourceCulture);
            }
        }
        
        public static string GISCore_Error_GeoServer {
            get {
                return ResourceManager.GetString("GISCore_Error_GeoServer", resourceCulture);
            }
        }
        
        public static string GISCore_Error_NoRouteFound {
            get {
                return ResourceManager.GetString("GISCore_Error_NoRouteFound", resourceCulture);
            }
        }
        
        public static string GISCore_Error_RouteRequestMinutesToWait {
            get {
                return ResourceManager.GetString("GISCore_Error_RouteRequestMinutesToWait", resourceCulture);
            }
        }
        
        public static string GISCore_Error_RouteRequestTryLater {
            get {
                return ResourceManager.GetString("GISCore_Error_RouteRequestTryLater", resourceCulture);
            }
        }
        
        public static string GISCore_Error_RoutingUnexpectedError {
            get {
                return ResourceManager.GetString("GISCore_Error_RoutingUnexpectedError", resourceCulture);
            }
        }
        
        public static string GISCore_Error_SearchstringNotFound {
            get {
                return ResourceManager.GetString("GISCore_Error_SearchstringNotFound", resourceCulture);
            }
        }
        
        public static string GISCore_Error_TooManyQueries {
            get {
                return ResourceManager.GetString("GISCore_Error_TooManyQueries", resourceCulture);
            }
        }
        
        public static string GISCore_Error_TooManyRouteQueries {
            get {
                return ResourceManager.GetString("GISCore_Error_TooManyRouteQueries", resourceCulture);
            }
        }
        
        public static string GISCore_Error_UnavailableAddress {
            get {
                return ResourceManager.GetString("GISCore_Error_UnavailableAddress", resourceCulture);
            }
        }
        
        public static string GISCore_Error_UnknownAddress {
            get {
                return ResourceManager.GetString("GISCore_Error_UnknownAddress", resourceCulture);
            }
        }
        
        public static string MapCtrl_Exception_LocationNotFound {
            get {
                return ResourceManager.GetString("MapCtrl_Exception_LocationNotFound", resourceCulture);
            }
        }
        
        public static string MapCtrl_Exception_RouteNotFound {
            get {
                return ResourceManager.GetString("MapCtrl_Exception_RouteNotFound", resourceCulture);
            }
        }
        
        public static string Map_Visible {
            get {
                return ResourceManager.GetString("Map_Visible", resourceCulture);
            }
        }
        
        public static string NrRetries_Text {
            get {
                return ResourceManager.GetString("NrRetries_Text", resourceCulture);
            }
        }
        
        public static string Retry_Plural_Extension {
            get {
                return ResourceManager.GetString("Retry_Plural_Extension", resourceCulture);
            }
        }
        
        public static string Retry_Singular_Extension {
            get {
                return ResourceManager.GetString("Retry_Singular_Extension", resourceCulture);
            }
        }
        
        public static string ReturnTour_Text {
            get {
                return ResourceManager.GetString("ReturnTour_Text", resourceCulture);
            }
        }
        
        public static string Show_Coordinates {
            get {
                return ResourceManager.GetString("Show_Coordinates", resourceCulture);
            }
        }
        
        public static string TourDetailsDlg_Column_Delivery {
            get {
                return ResourceManager.GetString("TourDetailsDlg_Column_Delivery", resourceCulture);
            }
        }
        
        public static string TourDetailsDlg_Column_Pickup {
            get {
                return ResourceManager.GetString("TourDetailsDlg_Column_Pickup", resourceCulture);
            }
        }
        
        public static string TourDetailsDlg_DepotReturn_String {
            get {
                return ResourceManager.GetString("TourDetailsDlg_DepotReturn_String", resourceCulture);
            }
        }
        
        public static string TourDetailsDlg_DrivingTimeTemplate_String {
            get {
                return ResourceManager.GetString("TourDetailsDlg_DrivingTimeTemplate_String", resourceCulture);
            }
        }
        
        public static string TourDetailsDlg_HandlingTimeTemplate_String {
            get {
                return ResourceManager.GetString("TourDetailsDlg_HandlingTimeTemplate_String", resourceCulture);
            }
        }
        
        public static string TourDetailsDlg_HandlingTime_String {
            get {
                return ResourceManager.GetString("TourDetailsDlg_HandlingTime_String", resourceCulture);
            }
        }
        
        public static string TourDetailsDlg_OvernightTemplate_String {
            get {
                return ResourceManager.GetString("TourDetailsDlg_OvernightTemplate_String", resourceCulture);
            }
        }
        
        public static string TourDetailsDlg_OvernightTime_String {
            get {
                return ResourceManager.GetString("TourDetailsDlg_OvernightTime_String", resourceCulture);
            }
        }
        
        public static string TourDetailsDlg_PauseTemplate_String {
            get {
                return ResourceManager.GetString("TourDetailsDlg_PauseTemplate_String", resourceCulture);
            }
        }
        
        public static string TourDetailsDlg_PauseTime_String {
            get {
                return ResourceManager.GetString("TourDetailsDlg_PauseTime_String", resourceCulture);
            }
        }
        
        public static string TourDetailsDlg_ShipmentTemplate_String {
            get {
                return ResourceManager.GetString("TourDetailsDlg_ShipmentTemplate_String", resourceCulture);
            }
        }
        
        public static string TourDetailsDlg_WaitingTimeTemplate_String {
            get {
                return ResourceManager.GetString("TourDetailsDlg_WaitingTimeTemplate_String", resourceCulture);
            }
        }
        
        public static string TourDetailsDlg_WaitingTime_String {
            get {
                return ResourceManager.GetString("TourDetailsDlg_WaitingTime_String", resourceCulture);
            }
        }
    }
}
