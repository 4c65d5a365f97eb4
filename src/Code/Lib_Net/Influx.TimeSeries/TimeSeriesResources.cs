namespace FendaVia.Influx.TimeSeries {
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres choses, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // via un outil tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class TimeSeriesResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// When this is null, lookups fall back to the current thread's CurrentUICulture. It is
        /// static, so setting Culture affects every caller in the process.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal TimeSeriesResources() {
        }
        
        /// <summary>
        ///   Retourne l'instance de ResourceManager, mise en cache, utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // The manager is created on first use, without a lock, so two first calls racing
                // here may each build one and one assignment replaces the other.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // This base name must match the embedded resource name, namespace plus file
                    // name. If the class or namespace is renamed without it, GetString finds no
                    // resources and throws MissingManifestResourceException.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FendaVia.Influx.TimeSeries.TimeSeriesResources", typeof(TimeSeriesResources).Assembly);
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
        ///   Recherche une chaîne localisée semblable à &apos;Une erreur est survenue lors de la réception d&apos;une valeur en dehors de l&apos;intervalle des valeurs [{0};{1}] de la série {2}&apos;.
        /// </summary>
        internal static string OutsideOfValuesError {
            get {
                // The format takes three arguments: {0} and {1} are the interval bounds and {2} is
                // the series.
                return ResourceManager.GetString("OutsideOfValuesError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Sauvegarde des données, série :  {0}. Nombre de lignes : {1}&apos;.
        /// </summary>
        internal static string SavingUserDataSamples {
            get {
                // The format takes {0} for the series name and {1} for the row count.
                return ResourceManager.GetString("SavingUserDataSamples", resourceCulture);
            }
        }
    }
}
