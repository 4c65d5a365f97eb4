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
    internal class HierarchyResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal HierarchyResources() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager effectuant le cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FendaVia.Influx.Hierarchies.HierarchyResources", typeof(HierarchyResources).Assembly);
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
        internal static string AreasLabel {
            get {
                return ResourceManager.GetString("AreasLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Custom hierarchy ({0}).
        /// </summary>
        internal static string CustomHierarchy {
            get {
                return ResourceManager.GetString("CustomHierarchy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Node mnemonic &apos;{0}&apos; is already used by the following entity <{1}>-<{2}>.
        /// </summary>
        internal static string DuplicateMnemonic {
            get {
                return ResourceManager.GetString("DuplicateMnemonic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à The parameter must be an area..
        /// </summary>
        internal static string EntityMustBeAnArea {
            get {
                return ResourceManager.GetString("EntityMustBeAnArea", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à The hierarchy &apos;{0}&apos; has already been registered..
        /// </summary>
        internal static string HierarchyAlreadyRegistered {
            get {
                return ResourceManager.GetString("HierarchyAlreadyRegistered", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Hierarchy &apos;{0}&apos; not found..
        /// </summary>
        internal static string HierarchyNameNotFound {
            get {
                return ResourceManager.GetString("HierarchyNameNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à The hierarchy service does not contain a hierarchy named &apos;{0}&apos;..
        /// </summary>
        internal static string HierarchyNotRegistered {
            get {
                return ResourceManager.GetString("HierarchyNotRegistered", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à The processing of the request can not be completed..
        /// </summary>
        internal static string HierarchyService_InvalidOperationException {
            get {
                return ResourceManager.GetString("HierarchyService_InvalidOperationException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Include children.
        /// </summary>
        internal static string IncludeChildrenLabel {
            get {
                return ResourceManager.GetString("IncludeChildrenLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Include stations.
        /// </summary>
        internal static string IncludeStationsLabel {
            get {
                return ResourceManager.GetString("IncludeStationsLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Node mnemonic can not be empty..
        /// </summary>
        internal static string MnemonicCantBeEmpty {
            get {
                return ResourceManager.GetString("MnemonicCantBeEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à The node &apos;{0}&apos; is lock and cannot not be modify..
        /// </summary>
        internal static string NodeLocked {
            get {
                return ResourceManager.GetString("NodeLocked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Parent instance is not valid..
        /// </summary>
        internal static string ParentEntityIsNotValid {
            get {
                return ResourceManager.GetString("ParentEntityIsNotValid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à The hierarchy root node could not be found in the hierarchy searched..
        /// </summary>
        internal static string ParentEntityNotFound {
            get {
                return ResourceManager.GetString("ParentEntityNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Time series are not allowed as entity node, and this node use the time series {0}.
        /// </summary>
        internal static string TimeSeriesIsNotAllowedAsEntityNode {
            get {
                return ResourceManager.GetString("TimeSeriesIsNotAllowedAsEntityNode", resourceCulture);
            }
        }
    }
}
