using System.Reflection;
using System.Resources;
using System.Diagnostics;
using System.Globalization;
using System.ComponentModel;
using System.CodeDom.Compiler;
namespace FendaVia.Influx.Reporting.DynamicReport {
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ReportingUIResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ReportingUIResources() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FendaVia.Influx.Reporting.DynamicReport.ReportingUIResources", typeof(ReportingUIResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Bad.
        /// </summary>
        internal static string DataSampleQuality_Bad {
            get {
                return ResourceManager.GetString("DataSampleQuality_Bad", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Estimated.
        /// </summary>
        internal static string DataSampleQuality_Estimated {
            get {
                return ResourceManager.GetString("DataSampleQuality_Estimated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Good.
        /// </summary>
        internal static string DataSampleQuality_Good {
            get {
                return ResourceManager.GetString("DataSampleQuality_Good", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Uncertain.
        /// </summary>
        internal static string DataSampleQuality_Uncertain {
            get {
                return ResourceManager.GetString("DataSampleQuality_Uncertain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à AutoCorrected.
        /// </summary>
        internal static string DataSampleValidityStatus_AutoCorrected {
            get {
                return ResourceManager.GetString("DataSampleValidityStatus_AutoCorrected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Invalid.
        /// </summary>
        internal static string DataSampleValidityStatus_Invalid {
            get {
                return ResourceManager.GetString("DataSampleValidityStatus_Invalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ManuallyHidden.
        /// </summary>
        internal static string DataSampleValidityStatus_ManuallyHidden {
            get {
                return ResourceManager.GetString("DataSampleValidityStatus_ManuallyHidden", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ManuallyInvalidated.
        /// </summary>
        internal static string DataSampleValidityStatus_ManuallyInvalidated {
            get {
                return ResourceManager.GetString("DataSampleValidityStatus_ManuallyInvalidated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ManuallyModified.
        /// </summary>
        internal static string DataSampleValidityStatus_ManuallyModified {
            get {
                return ResourceManager.GetString("DataSampleValidityStatus_ManuallyModified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ManuallyValidated.
        /// </summary>
        internal static string DataSampleValidityStatus_ManuallyValidated {
            get {
                return ResourceManager.GetString("DataSampleValidityStatus_ManuallyValidated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Valid.
        /// </summary>
        internal static string DataSampleValidityStatus_Valid {
            get {
                return ResourceManager.GetString("DataSampleValidityStatus_Valid", resourceCulture);
            }
        }
    }
}
