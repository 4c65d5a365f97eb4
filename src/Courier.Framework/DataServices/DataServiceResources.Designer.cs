namespace FendaVia.Influx.DataServices {
    using System;
    
    
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class DataServiceResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal DataServiceResources() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FendaVia.Influx.DataServices.DataServiceResources", typeof(DataServiceResources).Assembly);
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
        ///   Recherche une chaîne localisée semblable à An item from a different section already exists for id.
        /// </summary>
        internal static string AnItemFromADifferentSectionAlreadyExists {
            get {
                return ResourceManager.GetString("AnItemFromADifferentSectionAlreadyExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à At least on filter parameter must be specified.
        /// </summary>
        internal static string AtLeastOnFilterParameterMustBeSpecified {
            get {
                return ResourceManager.GetString("AtLeastOnFilterParameterMustBeSpecified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Catchments.
        /// </summary>
        internal static string Catchments {
            get {
                return ResourceManager.GetString("Catchments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Data node.
        /// </summary>
        internal static string DataNode {
            get {
                return ResourceManager.GetString("DataNode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à DateTime.
        /// </summary>
        internal static string DateTime {
            get {
                return ResourceManager.GetString("DateTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Error on client query.
        /// </summary>
        internal static string ErrorOnClientQuery {
            get {
                return ResourceManager.GetString("ErrorOnClientQuery", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ForecastDateTime.
        /// </summary>
        internal static string ForecastDateTime {
            get {
                return ResourceManager.GetString("ForecastDateTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à InfluxDataServiceRequestResult.
        /// </summary>
        internal static string InfluxDataServiceRequestResult {
            get {
                return ResourceManager.GetString("InfluxDataServiceRequestResult", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Invalid.
        /// </summary>
        internal static string Invalid {
            get {
                return ResourceManager.GetString("Invalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Invalid aggregation period.
        /// </summary>
        internal static string InvalidAvggregationPeriod {
            get {
                return ResourceManager.GetString("InvalidAvggregationPeriod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Invalidity.
        /// </summary>
        internal static string Invalidity {
            get {
                return ResourceManager.GetString("Invalidity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à The dimension : {0} doesn&apos;t exist in the database you are trying to reach..
        /// </summary>
        internal static string InvalidUnitConfiguationMissingDimension {
            get {
                return ResourceManager.GetString("InvalidUnitConfiguationMissingDimension", resourceCulture);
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
        internal static string Models {
            get {
                return ResourceManager.GetString("Models", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à SpatialData.
        /// </summary>
        internal static string SpatialData {
            get {
                return ResourceManager.GetString("SpatialData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Spatial grid is null.
        /// </summary>
        internal static string SpatialGridNull {
            get {
                return ResourceManager.GetString("SpatialGridNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à SpatialTimeSeries.
        /// </summary>
        internal static string SpatialTimeSeries {
            get {
                return ResourceManager.GetString("SpatialTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Value.
        /// </summary>
        internal static string Value {
            get {
                return ResourceManager.GetString("Value", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à VectorSpatialTimeSeries.
        /// </summary>
        internal static string VectorSpatialTimeSeries {
            get {
                return ResourceManager.GetString("VectorSpatialTimeSeries", resourceCulture);
            }
        }
    }
}
