/*
 * Gives typed access to the indicator strings. Each static property looks up one key in the
 * assembly resource set named FendaVia.Influx.Indicators.IndicatorResources. The lookup goes
 * through a ResourceManager created on first use. It uses the Culture override when one is set;
 * otherwise ResourceManager falls back to the current thread's UI culture. The strings cover
 * indicator titles, relative time-range labels and the messages used by indicator lookups.
 */
namespace FendaVia.Influx.Indicators;
/// <summary>
/// DebuggerNonUserCode makes the debugger treat these members as non-user code, so stepping passes
/// over them.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
internal class IndicatorResources {
    
    /// <summary>
    /// Cached resource manager. It stays null until ResourceManager is first read.
    /// </summary>
    private static global::System.Resources.ResourceManager resourceMan;
    
    /// <summary>
    /// Null by default. A null culture passed to GetString makes it use the current UI culture.
    /// </summary>
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    /// <summary>
    /// The constructor is internal and never needed, because every member is static. The
    /// suppression marks it as intentionally uncalled.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal IndicatorResources() {
    }
    
    /// <summary>
    /// Hidden from default editor completion lists, though still callable.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager ResourceManager {
        get {
            // Creation is deferred to the first access. The instance is built in a local and then
            // stored in the field.
            if (object.ReferenceEquals(resourceMan, null)) {
                // The base name must match the embedded resource name in this assembly. If either
                // changes alone, every lookup below fails.
                global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FendaVia.Influx.Indicators.IndicatorResources", typeof(IndicatorResources).Assembly);
                resourceMan = temp;
            }
            return resourceMan;
        }
    }
    
    /// <summary>
    ///   Overrides the current thread's CurrentUICulture property for all
    ///   resource lookups using this strongly typed resource class.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Globalization.CultureInfo Culture {
        get {
            return resourceCulture;
        }
        // The field is static, so setting Culture changes lookups for every thread, not just the
        // caller's.
        set {
            resourceCulture = value;
        }
    }
    
    internal static string AverageHighSensorClogging {
        get {
            // Every property passes its own name as the key. GetString returns null when a key is
            // absent from the resource set.
            return ResourceManager.GetString("AverageHighSensorClogging", resourceCulture);
        }
    }
    
    internal static string AverageTotalHeightClogging {
        get {
            return ResourceManager.GetString("AverageTotalHeightClogging", resourceCulture);
        }
    }
    
    internal static string CalendarRainAccumulationBySubareas {
        get {
            return ResourceManager.GetString("CalendarRainAccumulationBySubareas", resourceCulture);
        }
    }
    
    internal static string CalendarRainAccumulationKpi {
        get {
            return ResourceManager.GetString("CalendarRainAccumulationKpi", resourceCulture);
        }
    }
    
    internal static string DrainVolumeArea {
        get {
            return ResourceManager.GetString("DrainVolumeArea", resourceCulture);
        }
    }
    
    internal static string FlowAccumulation {
        get {
            return ResourceManager.GetString("FlowAccumulation", resourceCulture);
        }
    }
    
    internal static string ForecastVolume {
        get {
            return ResourceManager.GetString("ForecastVolume", resourceCulture);
        }
    }
    
    internal static string HindcastAndForecastVolume {
        get {
            return ResourceManager.GetString("HindcastAndForecastVolume", resourceCulture);
        }
    }
    
    internal static string HindcastVolume {
        get {
            return ResourceManager.GetString("HindcastVolume", resourceCulture);
        }
    }
    
    internal static string IndicatorIsAlreadyRegisteredException {
        get {
            return ResourceManager.GetString("IndicatorIsAlreadyRegisteredException", resourceCulture);
        }
    }
    
    /// <summary>
    /// IndicatorManagerExtensions formats this string with the indicator name when a lookup does
    /// not find exactly one match.
    /// </summary>
    internal static string IndicatorNotFound {
        get {
            return ResourceManager.GetString("IndicatorNotFound", resourceCulture);
        }
    }
    
    /// <summary>
    /// The time-range labels below are read again on each access rather than cached, so a Culture
    /// change takes effect on the next read.
    /// </summary>
    internal static string Minus24Hours {
        get {
            return ResourceManager.GetString("Minus24Hours", resourceCulture);
        }
    }
    
    internal static string Minus30Days {
        get {
            return ResourceManager.GetString("Minus30Days", resourceCulture);
        }
    }
    
    internal static string Minus48Hours {
        get {
            return ResourceManager.GetString("Minus48Hours", resourceCulture);
        }
    }
    
    internal static string Minus7Days {
        get {
            return ResourceManager.GetString("Minus7Days", resourceCulture);
        }
    }
    
    internal static string Month {
        get {
            return ResourceManager.GetString("Month", resourceCulture);
        }
    }
    
    internal static string ObservedAndForecastVolume {
        get {
            return ResourceManager.GetString("ObservedAndForecastVolume", resourceCulture);
        }
    }
    
    internal static string ObservedVolume {
        get {
            return ResourceManager.GetString("ObservedVolume", resourceCulture);
        }
    }
    
    internal static string RainAccumulation {
        get {
            return ResourceManager.GetString("RainAccumulation", resourceCulture);
        }
    }
    
    internal static string RainIncrementalAccumulation {
        get {
            return ResourceManager.GetString("RainIncrementalAccumulation", resourceCulture);
        }
    }
    
    internal static string RainIntensity {
        get {
            return ResourceManager.GetString("RainIntensity", resourceCulture);
        }
    }
    
    internal static string SubAreaRain {
        get {
            return ResourceManager.GetString("SubAreaRain", resourceCulture);
        }
    }
    
    internal static string SubAreaRainYesterday {
        get {
            return ResourceManager.GetString("SubAreaRainYesterday", resourceCulture);
        }
    }
    
    internal static string Today {
        get {
            return ResourceManager.GetString("Today", resourceCulture);
        }
    }
    
    internal static string Week {
        get {
            return ResourceManager.GetString("Week", resourceCulture);
        }
    }
    
    /// <summary>
    /// Like every property here, it follows the lookup rule of the Culture property: the override
    /// when set, otherwise the thread's UI culture.
    /// </summary>
    internal static string Yesterday {
        get {
            return ResourceManager.GetString("Yesterday", resourceCulture);
        }
    }
}
