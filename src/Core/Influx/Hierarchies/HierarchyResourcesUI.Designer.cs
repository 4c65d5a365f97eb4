using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;

namespace FendaVia.Influx.Hierarchies {
    /// <summary>
    ///   Une classe de ressources fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder.
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis exécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [DebuggerNonUserCode()]
    [CompilerGenerated()]
    internal class HierarchyResourcesUI {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal HierarchyResourcesUI() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager effectuant le cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FendaVia.Influx.Hierarchies.HierarchyResourcesUI", typeof(HierarchyResourcesUI).Assembly);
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
        ///   Recherche une chaîne localisée semblable à Areas.
        /// </summary>
        internal static string AreasNode {
            get {
                return ResourceManager.GetString("AreasNode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Catchments.
        /// </summary>
        internal static string Catchements {
            get {
                return ResourceManager.GetString("Catchements", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Connectors.
        /// </summary>
        internal static string ConnectorsNode {
            get {
                return ResourceManager.GetString("ConnectorsNode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Elements.
        /// </summary>
        internal static string DataNode {
            get {
                return ResourceManager.GetString("DataNode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Geographic.
        /// </summary>
        internal static string GeographicNode {
            get {
                return ResourceManager.GetString("GeographicNode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Indicators.
        /// </summary>
        internal static string IndicatorsNode {
            get {
                return ResourceManager.GetString("IndicatorsNode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Layers.
        /// </summary>
        internal static string Layers {
            get {
                return ResourceManager.GetString("Layers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Models.
        /// </summary>
        internal static string ModelsNode {
            get {
                return ResourceManager.GetString("ModelsNode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0}[{1}].
        /// </summary>
        internal static string ModelTimeSeriesNameFormat {
            get {
                return ResourceManager.GetString("ModelTimeSeriesNameFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Organizations.
        /// </summary>
        internal static string OrganizationsNode {
            get {
                return ResourceManager.GetString("OrganizationsNode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Performance.
        /// </summary>
        internal static string PerformanceNode {
            get {
                return ResourceManager.GetString("PerformanceNode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Series.
        /// </summary>
        internal static string SeriesNode {
            get {
                return ResourceManager.GetString("SeriesNode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à System.
        /// </summary>
        internal static string SystemNode {
            get {
                return ResourceManager.GetString("SystemNode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Task.
        /// </summary>
        internal static string TaskNode {
            get {
                return ResourceManager.GetString("TaskNode", resourceCulture);
            }
        }
    }
}
