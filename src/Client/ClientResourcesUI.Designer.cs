namespace FendaVia.Influx.Client {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ClientResourcesUI {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ClientResourcesUI() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FendaVia.Influx.Client.ClientResourcesUI", typeof(ClientResourcesUI).Assembly);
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
        
        internal static string GeneralPropertiesTabName {
            get {
                return ResourceManager.GetString("GeneralPropertiesTabName", resourceCulture);
            }
        }
        
        internal static string Imax {
            get {
                return ResourceManager.GetString("Imax", resourceCulture);
            }
        }
        
        internal static string InvalidUnitConfiguationMissingDimension {
            get {
                return ResourceManager.GetString("InvalidUnitConfiguationMissingDimension", resourceCulture);
            }
        }
        
        internal static string ModelForecastTimeSeriesChartNameFormat {
            get {
                return ResourceManager.GetString("ModelForecastTimeSeriesChartNameFormat", resourceCulture);
            }
        }
        
        internal static string ModelTimeSeriesChartNameFormat {
            get {
                return ResourceManager.GetString("ModelTimeSeriesChartNameFormat", resourceCulture);
            }
        }
        
        internal static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        internal static string RainEvents {
            get {
                return ResourceManager.GetString("RainEvents", resourceCulture);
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
    }
}
