namespace NLClientApp.Core.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Strings {
        
        public static string VersionCheckerLocError {
            get {
                return ResourceManager.GetString("VersionCheckerLocError", resourceCulture);
            }
        }
        
        public static string VersionCheckerLocInstalledVerStr {
            get {
                return ResourceManager.GetString("VersionCheckerLocInstalledVerStr", resourceCulture);
            }
        }
        
        public static string VersionCheckerLocLatestVerStr {
            get {
                return ResourceManager.GetString("VersionCheckerLocLatestVerStr", resourceCulture);
            }
        }
        
        public static string VersionCheckerLocLocalVerNOTFound {
            get {
                return ResourceManager.GetString("VersionCheckerLocLocalVerNOTFound", resourceCulture);
            }
        }
        
        public static string VersionCheckerLocNoInstalledVersion {
            get {
                return ResourceManager.GetString("VersionCheckerLocNoInstalledVersion", resourceCulture);
            }
        }
        
        public static string VersionCheckerLocRemoteVerNOTFound {
            get {
                return ResourceManager.GetString("VersionCheckerLocRemoteVerNOTFound", resourceCulture);
            }
        }
        
        public static string VersionCheckerLocUpdateAvailable {
            get {
                return ResourceManager.GetString("VersionCheckerLocUpdateAvailable", resourceCulture);
            }
        }
        
        public static string VersionCheckerLocUpdateBtn {
            get {
                return ResourceManager.GetString("VersionCheckerLocUpdateBtn", resourceCulture);
            }
        }
        
        public static string VersionCheckerLocUpdateDLError {
            get {
                return ResourceManager.GetString("VersionCheckerLocUpdateDLError", resourceCulture);
            }
        }
        
        public static string VersionCheckerLocUpdateDLInProgress {
            get {
                return ResourceManager.GetString("VersionCheckerLocUpdateDLInProgress", resourceCulture);
            }
        }
        
        public static string VersionCheckerLocUpdateDLSuccess {
            get {
                return ResourceManager.GetString("VersionCheckerLocUpdateDLSuccess", resourceCulture);
            }
        }
        
        public static string VersionCheckerLocUpdateError {
            get {
                return ResourceManager.GetString("VersionCheckerLocUpdateError", resourceCulture);
            }
        }
        
        public static string VersionCheckerLocUpdateNOTAvailable {
            get {
                return ResourceManager.GetString("VersionCheckerLocUpdateNOTAvailable", resourceCulture);
            }
        }
        
        public static string VersionCheckerLocUpdateSuccess {
            get {
                return ResourceManager.GetString("VersionCheckerLocUpdateSuccess", resourceCulture);
            }
        }
        
        public static string VersionCheckerNewVersionColon {
            get {
                return ResourceManager.GetString("VersionCheckerNewVersionColon", resourceCulture);
            }
        }
        
        public static string VersionCheckerNewVersionMessage {
            get {
                return ResourceManager.GetString("VersionCheckerNewVersionMessage", resourceCulture);
            }
        }
        
        public static string VersionCheckerNLUpdateDLSuccess {
            get {
                return ResourceManager.GetString("VersionCheckerNLUpdateDLSuccess", resourceCulture);
            }
        }
        
        public static string VersionCheckerNoNewVersionMessage {
            get {
                return ResourceManager.GetString("VersionCheckerNoNewVersionMessage", resourceCulture);
            }
        }
        
        public static string VersionCheckerNotConnectedLocalError {
            get {
                return ResourceManager.GetString("VersionCheckerNotConnectedLocalError", resourceCulture);
            }
        }
        
        public static string VersionCheckerTitle {
            get {
                return ResourceManager.GetString("VersionCheckerTitle", resourceCulture);
            }
        }
        
        public static string WhiteAccent {
            get {
                return ResourceManager.GetString("WhiteAccent", resourceCulture);
            }
        }
        
        public static string YellowAccent {
            get {
                return ResourceManager.GetString("YellowAccent", resourceCulture);
            }
        }
    }
}
