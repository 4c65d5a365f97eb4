namespace FendaVia.Em2s {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Em2sExtensionsResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Em2sExtensionsResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FendaVia.Influx.Em2sExtensions.Em2sExtensionsResources", typeof(Em2sExtensionsResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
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
        ///   Looks up a localized string similar to AllowManualDataEntry.
        /// </summary>
        internal static string AllowManualDataEntry {
            get {
                return ResourceManager.GetString("AllowManualDataEntry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Au moins l&apos;une des sources suivantes doit être non vide&lt;br&gt;{0}.
        /// </summary>
        internal static string AtLeastOneNonNullSourceIsRequired {
            get {
                return ResourceManager.GetString("AtLeastOneNonNullSourceIsRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &apos;{0}&apos; manque d&apos;au moins l&apos;une des références :
        ///La première référence est obligatoire
        ///La deuxième référence est facultative. Si fournie sa valeur sera additionnée à la valeur de la première série.
        ///
        ///&lt;br/&gt;{1}.
        /// </summary>
        internal static string AtLeastOneOfReferenceMustBeConfigured {
            get {
                return ResourceManager.GetString("AtLeastOneOfReferenceMustBeConfigured", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DataEntrySettings.
        /// </summary>
        internal static string DataEntrySettings {
            get {
                return ResourceManager.GetString("DataEntrySettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to KeyValueTableTimeSeries.
        /// </summary>
        internal static string KeyValueTableTimeSeries {
            get {
                return ResourceManager.GetString("KeyValueTableTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        internal static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ScalarTablePatternTimeSeries.
        /// </summary>
        internal static string ScalarTablePatternTimeSeries {
            get {
                return ResourceManager.GetString("ScalarTablePatternTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ScalarTimeSeriesCompositionKey.
        /// </summary>
        internal static string ScalarTimeSeriesCompositionKey {
            get {
                return ResourceManager.GetString("ScalarTimeSeriesCompositionKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ScalarTimeSeriesCompositionKey.CompositionKey.
        /// </summary>
        internal static string ScalarTimeSeriesCompositionKey_CompositionKey {
            get {
                return ResourceManager.GetString("ScalarTimeSeriesCompositionKey_CompositionKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Vos données sont dans un état corrompu, l&apos;entité singleton &quot;{0}&quot; de type &quot;{1}&quot; n&apos;existe pas..
        /// </summary>
        internal static string SingletonEntityDoesntExists {
            get {
                return ResourceManager.GetString("SingletonEntityDoesntExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Vos données sont dans un état corrompu, l&apos;entité singleton &quot;{0}&quot; de type &quot;{1}&quot; n&apos;est pas unique..
        /// </summary>
        internal static string SingletonEntityIsNotUnique {
            get {
                return ResourceManager.GetString("SingletonEntityIsNotUnique", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SpatialGrid.
        /// </summary>
        internal static string SpatialGrid {
            get {
                return ResourceManager.GetString("SpatialGrid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SpatialVector2DTimeSeries.
        /// </summary>
        internal static string SpatialVector2DTimeSeries {
            get {
                return ResourceManager.GetString("SpatialVector2DTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TableTimeSeries.
        /// </summary>
        internal static string TableTimeSeries {
            get {
                return ResourceManager.GetString("TableTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Critical error: The object {0}:{1}, {2} cannot be validated : {3}.
        /// </summary>
        internal static string ValidationCriticalError {
            get {
                return ResourceManager.GetString("ValidationCriticalError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Value.
        /// </summary>
        internal static string Value {
            get {
                return ResourceManager.GetString("Value", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Vector2DTimeSeries.
        /// </summary>
        internal static string Vector2DTimeSeries {
            get {
                return ResourceManager.GetString("Vector2DTimeSeries", resourceCulture);
            }
        }
    }
}
