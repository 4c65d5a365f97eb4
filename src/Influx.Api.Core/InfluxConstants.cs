/*
 * Enumerations shared across the API. Each one except the last three is a data contract in the
 * influx 1.0.0 schema namespace, with every member marked EnumMember, so data-contract
 * serialization writes members by name. Each of those also carries localizable display-name
 * attributes that point at resource classes, which lets the UI show translated labels for the type
 * and each member. The last three enums are plain, carry no attributes and take implicit numbers
 * from 0 or from an explicit start.
 */
using FendaVia.Em2s;
using System.Runtime.Serialization;

namespace FendaVia.Influx
{
    /// <summary>
    /// Flags enum whose Ascii member is 0, so Ascii is not a bit of its own: (format &amp; Ascii)
    /// != 0 is false for every value, and Ascii only means that no other flag is set. Xml |
    /// TopkapiTextFile gives the combined value 3.
    /// </summary>
    [DataContract(Name = "PublicationScalarTimeSeriesDataFormat", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [Flags]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Format))]
    public enum PublicationScalarTimeSeriesDataFormat
    {
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Ascii))]
        Ascii = 0,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Xml))]
        Xml = 1,

        /// <summary>
        /// 1 &lt;&lt; 1 is 2, the bit after Xml's 1; a further flag would take 1 &lt;&lt; 2, which
        /// is 4.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.TopkapiTextFile))]
        TopkapiTextFile = 1 << 1,
    }

    /// <summary>
    /// Three sizes numbered 0 to 2; Small is 0 and is therefore the default value of a PushpinSize
    /// field.
    /// </summary>
    [DataContract(Name = "PushpinSize", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(ServiceResources), nameof(ServiceResources.PushpinSize))]
    public enum PushpinSize
    {
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ServiceResources), nameof(ServiceResources.Small))]
        Small = 0,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ServiceResources), nameof(ServiceResources.Normal))]
        Normal = 1,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ServiceResources), nameof(ServiceResources.Large))]
        Large = 2
    }

    /// <summary>
    /// The DataContract has no Name, so the contract name is the type name. The explicit numbers
    /// 0–3 keep each member's integer value fixed even if the members are reordered.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.ReportRenderFormat))]
    public enum ReportRenderFormat
    {
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.Word))]
        Word = 0,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.Pdf))]
        Pdf = 1,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.Excel))]
        Excel = 2,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.Zip))]
        Zip = 3
    }

    /// <summary>
    /// NoCache is 0 and therefore the default value; Cache is 1.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.SpatialWmsRasterLayerCache))]
    public enum SpatialWmsRasterLayerCache
    {
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.NoCache))]
        NoCache = 0,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Cache))]
        Cache = 1,

        /// <summary>
        /// No explicit value, so ProActiveCache takes the previous value plus one, which is 2.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.ProActiveCache))]
        ProActiveCache
    }

    /// <summary>
    /// Numbered in two blocks, 1–2 and 101–109, which leaves room to add members inside each block.
    /// No member is 0, so default(StandardEventTypes) matches no named member.
    /// </summary>
    [DataContract(Name = "StandardEventTypes", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(Events.EventsResourcesUI), nameof(Events.EventsResourcesUI.StandardEventTypes))]
    public enum StandardEventTypes
    {
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(Events.EventsResourcesUI), nameof(Events.EventsResourcesUI.EventTypeInvalidData))]
        InvalidData = 1,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(Events.EventsResourcesUI), nameof(Events.EventsResourcesUI.EventTypeMissingData))]
        MissingData = 2,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(Events.EventsResourcesUI), nameof(Events.EventsResourcesUI.EventTypeOverflow))]
        Overflow = 101,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(Events.EventsResourcesUI), nameof(Events.EventsResourcesUI.EventTypePump))]
        Pump = 102,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(Events.EventsResourcesUI), nameof(Events.EventsResourcesUI.EventTypeLevel))]
        Level = 103,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(Events.EventsResourcesUI), nameof(Events.EventsResourcesUI.EventTypeFlow))]
        Flow = 104,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(Events.EventsResourcesUI), nameof(Events.EventsResourcesUI.EventTypeVolume))]
        Volume = 105,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(Events.EventsResourcesUI), nameof(Events.EventsResourcesUI.EventTypePumpingStation))]
        PumpingStation = 106,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(Events.EventsResourcesUI), nameof(Events.EventsResourcesUI.EventTypeSpillover))]
        Spillover = 107,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(Events.EventsResourcesUI), nameof(Events.EventsResourcesUI.EventTypeHeight))]
        Height = 108,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(Events.EventsResourcesUI), nameof(Events.EventsResourcesUI.EventTypeCatchpitInlet))]
        CatchpitInlet = 109,
    }

    /// <summary>
    /// Thirty-four members in four numbered blocks: 1–5, 10–16, 51–54 and 101–118. No member is 0.
    /// IInfluxEntitySaveChangesContext.GetStandardQuantity maps each value to an Em2s
    /// StandardQuantity. A new member can fill a gap, for example 17 after Temperature, without
    /// shifting the existing numbers.
    /// </summary>
    [DataContract(Name = "StandardQuantities", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.StandardQuantities))]
    public enum StandardQuantities
    {
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.Boolean))]
        Boolean = 1,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.Percent))]
        Percent = 2,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.Duration))]
        Duration = 3,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.Fault))]
        Fault = 4,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.OutfallIntrusion))]
        OutfallIntrusion = 5,

        /// <summary>
        /// Second block starts at 10, leaving 6–9 free after OutfallIntrusion.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.Depth))]
        Depth = 10,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.Flow))]
        Flow = 11,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.Volume))]
        Volume = 12,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.WaterElevation))]
        WaterElevation = 13,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.WaterColumnHeight))]
        WaterColumnHeight = 14,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.Pressure))]
        Pressure = 15,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.Temperature))]
        Temperature = 16,

        /// <summary>
        /// Third block starts at 51, leaving 17–50 free after Temperature.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.Precipitation))]
        Precipitation = 51,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.PrecipitationIntensity))]
        PrecipitationIntensity = 52,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.GatePosition))]
        GatePosition = 53,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.RotationSpeed))]
        RotationSpeed = 54,

        /// <summary>
        /// Last block starts at 101 and runs without gaps to OperatingMode at 118.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.Concentration))]
        Concentration = 101,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.ConcentrationPpm))]
        ConcentrationPpm = 102,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.PH))]
        PH = 103,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.RedoxPotential))]
        RedoxPotential = 104,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.Turbidity))]
        Turbidity = 105,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.Conductivity))]
        Conductivity = 106,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.Power))]
        Power = 107,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.PumpEfficiency))]
        PumpEfficiency = 108,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.ElectricCurrent))]
        ElectricCurrent = 109,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.PowerConsumption))]
        PowerConsumption = 110,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.PowerConsumptionEfficiency))]
        PowerConsumptionEfficiency = 111,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.PowerConsumptionReactive))]
        PowerConsumptionReactive = 112,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.PowerConsumptionCostEfficiency))]
        PowerConsumptionCostEfficiency = 113,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.Cost))]
        Cost = 114,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.Velocity))]
        Velocity = 115,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.Mass))]
        Mass = 116,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.Surface))]
        Surface = 117,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.OperatingMode))]
        OperatingMode = 118
    }

    /// <summary>
    /// CurrentValue is 0 and therefore the default; the four aggregate choices Sum, Min, Max and
    /// Avg follow as 1 to 4.
    /// </summary>
    [DataContract(Name = "UserMessageBodyInputType", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.UserMessageBodyInputType))]
    public enum UserMessageBodyInputType
    {
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.CurrentValue))]
        CurrentValue = 0,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Sum))]
        Sum = 1,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Min))]
        Min = 2,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Max))]
        Max = 3,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Avg))]
        Avg = 4
    }

    /// <summary>
    /// Type of IInfluxSimulation.ModelsExecutionQueryStrategy. The members are implicitly numbered
    /// Isolate 0 and MergeUsingSnapshotTime 1, so inserting a member before the last one would
    /// change its value.
    /// </summary>
    public enum InfluxSimulationModelsStrategy
    { 
        Isolate,

        MergeUsingSnapshotTime
    }

    /// <summary>
    /// Implicit numbering makes WhenIdle 0 and therefore the default, with Immediately as 1.
    /// </summary>
    public enum RestartApplicationOption
    { 
        WhenIdle,

        Immediately
    }

    /// <summary>
    /// Type of IInfluxSimulation.SimulationType. Numbering starts at 1, so an unset value of 0
    /// matches no member.
    /// </summary>
    public enum InfluxSimulationType
    {        
        Default = 1,
        
        Scenario = 2,
        
        UserSimulation = 3
    }
}
