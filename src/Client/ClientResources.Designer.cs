namespace FendaVia.Influx.Client {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ClientResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ClientResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FendaVia.Influx.Client.ClientResources", typeof(ClientResources).Assembly);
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
        
        internal static string BubbleWidget {
            get {
                return ResourceManager.GetString("BubbleWidget", resourceCulture);
            }
        }
        
        internal static string CarouselWidget {
            get {
                return ResourceManager.GetString("CarouselWidget", resourceCulture);
            }
        }
        
        internal static string ChartWidget {
            get {
                return ResourceManager.GetString("ChartWidget", resourceCulture);
            }
        }
        
        internal static string DryPeriod {
            get {
                return ResourceManager.GetString("DryPeriod", resourceCulture);
            }
        }
        
        internal static string Elements {
            get {
                return ResourceManager.GetString("Elements", resourceCulture);
            }
        }
        
        internal static string ElementWidget {
            get {
                return ResourceManager.GetString("ElementWidget", resourceCulture);
            }
        }
        
        internal static string EntityPartialView {
            get {
                return ResourceManager.GetString("EntityPartialView", resourceCulture);
            }
        }
        
        internal static string EventWidget {
            get {
                return ResourceManager.GetString("EventWidget", resourceCulture);
            }
        }
        
        internal static string GeometryLayer {
            get {
                return ResourceManager.GetString("GeometryLayer", resourceCulture);
            }
        }
        
        internal static string Imax {
            get {
                return ResourceManager.GetString("Imax", resourceCulture);
            }
        }
        
        internal static string InstantTimeSeriesDataSourceItemUnableToLoadTimeSeries {
            get {
                return ResourceManager.GetString("InstantTimeSeriesDataSourceItemUnableToLoadTimeSeries", resourceCulture);
            }
        }
        
        internal static string InvalidDataSource {
            get {
                return ResourceManager.GetString("InvalidDataSource", resourceCulture);
            }
        }
        
        internal static string ItemAlreadyRegistered {
            get {
                return ResourceManager.GetString("ItemAlreadyRegistered", resourceCulture);
            }
        }
        
        internal static string MapLayerGroup {
            get {
                return ResourceManager.GetString("MapLayerGroup", resourceCulture);
            }
        }
        
        internal static string MapWidget {
            get {
                return ResourceManager.GetString("MapWidget", resourceCulture);
            }
        }
        
        internal static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        internal static string OperationsWidget {
            get {
                return ResourceManager.GetString("OperationsWidget", resourceCulture);
            }
        }
        
        internal static string RainEvents {
            get {
                return ResourceManager.GetString("RainEvents", resourceCulture);
            }
        }
        
        internal static string RainEventWidget {
            get {
                return ResourceManager.GetString("RainEventWidget", resourceCulture);
            }
        }
        
        internal static string ScalarTimeSeriesDataSourceUnableToLoadTimeSeries {
            get {
                return ResourceManager.GetString("ScalarTimeSeriesDataSourceUnableToLoadTimeSeries", resourceCulture);
            }
        }
        
        internal static string SpatialRasterLayer {
            get {
                return ResourceManager.GetString("SpatialRasterLayer", resourceCulture);
            }
        }
        
        internal static string StackPanelWidget {
            get {
                return ResourceManager.GetString("StackPanelWidget", resourceCulture);
            }
        }
        
        internal static string TabControlWidget {
            get {
                return ResourceManager.GetString("TabControlWidget", resourceCulture);
            }
        }
        
        internal static string TableWidget {
            get {
                return ResourceManager.GetString("TableWidget", resourceCulture);
            }
        }
        
        internal static string ThemeAlreadyExists {
            get {
                return ResourceManager.GetString("ThemeAlreadyExists", resourceCulture);
            }
        }
        
        internal static string TimeSeriesNotExists {
            get {
                return ResourceManager.GetString("TimeSeriesNotExists", resourceCulture);
            }
        }
        
        internal static string ViewAlreadyExists {
            get {
                return ResourceManager.GetString("ViewAlreadyExists", resourceCulture);
            }
        }
        
        internal static string WMSLayer {
            get {
                return ResourceManager.GetString("WMSLayer", resourceCulture);
            }
        }
        
        internal static string YearlyChart {
            get {
                return ResourceManager.GetString("YearlyChart", resourceCulture);
            }
        }
    }
}
