namespace DormeLia.Common.Resources {
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um Änderungen hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen Sie dann ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class AppResourcesLib {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public AppResourcesLib() {
        }
        
        /// <summary>
        ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DormeLia.Common.Resources.AppResourcesLib", typeof(AppResourcesLib).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen 
        ///   Threads für alle Ressourcenzuordnungen, welche die stark typisierte Ressourcenklasse verwenden.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string BluetoothOffHeader {
            get {
                return ResourceManager.GetString("BluetoothOffHeader", resourceCulture);
            }
        }
        
        public static string BluetoothOffText {
            get {
                return ResourceManager.GetString("BluetoothOffText", resourceCulture);
            }
        }
        
        public static string GeoPermissionGeneralHeader {
            get {
                return ResourceManager.GetString("GeoPermissionGeneralHeader", resourceCulture);
            }
        }
        
        public static string GeoPermissionGeneralText {
            get {
                return ResourceManager.GetString("GeoPermissionGeneralText", resourceCulture);
            }
        }
        
        public static string JsonFile {
            get {
                return ResourceManager.GetString("JsonFile", resourceCulture);
            }
        }
        
        public static string LocationAccuracyHeader {
            get {
                return ResourceManager.GetString("LocationAccuracyHeader", resourceCulture);
            }
        }
        
        public static string LocationAccuracyText {
            get {
                return ResourceManager.GetString("LocationAccuracyText", resourceCulture);
            }
        }
        
        public static string LocationBackgroundSettingsHeader {
            get {
                return ResourceManager.GetString("LocationBackgroundSettingsHeader", resourceCulture);
            }
        }
        
        public static string LocationBackgroundSettingsText {
            get {
                return ResourceManager.GetString("LocationBackgroundSettingsText", resourceCulture);
            }
        }
        
        public static string LocationSettingsHeader {
            get {
                return ResourceManager.GetString("LocationSettingsHeader", resourceCulture);
            }
        }
        
        public static string LocationSettingsHeader9 {
            get {
                return ResourceManager.GetString("LocationSettingsHeader9", resourceCulture);
            }
        }
        
        public static string LocationSettingsText {
            get {
                return ResourceManager.GetString("LocationSettingsText", resourceCulture);
            }
        }
        
        public static string LocationSettingsText12 {
            get {
                return ResourceManager.GetString("LocationSettingsText12", resourceCulture);
            }
        }
        
        public static string LocationSettingsText9 {
            get {
                return ResourceManager.GetString("LocationSettingsText9", resourceCulture);
            }
        }
        
        public static string NotificationQuestionnaireHeader {
            get {
                return ResourceManager.GetString("NotificationQuestionnaireHeader", resourceCulture);
            }
        }
        
        public static string NotificationQuestionnaireText {
            get {
                return ResourceManager.GetString("NotificationQuestionnaireText", resourceCulture);
            }
        }
        
        public static string ServiceMessage {
            get {
                return ResourceManager.GetString("ServiceMessage", resourceCulture);
            }
        }
        
        public static string ServiceMessageTitle {
            get {
                return ResourceManager.GetString("ServiceMessageTitle", resourceCulture);
            }
        }
        
        public static string WalkthroughAutoResetPopup {
            get {
                return ResourceManager.GetString("WalkthroughAutoResetPopup", resourceCulture);
            }
        }
        
        public static string WalkthroughHeaderAutoReset {
            get {
                return ResourceManager.GetString("WalkthroughHeaderAutoReset", resourceCulture);
            }
        }
    }
}
