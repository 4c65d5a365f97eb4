// Stand-in for the maker's Aquadvanced products the module plugs into (pump and energy monitoring,
// worksites, communication, WWTP simulation, model elements): the contracts the module's entities
// implement and the services it replaces. Namespaces the module only imports hold one marker each.
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Aquadvanced.PumpAndEnergyMonitoring.Water.Entities;

namespace Lordetro.Aquadvanced.PumpAndEnergyMonitoring.Water.Entities
{
    /// <summary>A pump as pump and energy monitoring sees it.</summary>
    public partial interface IPump : IEntityBase
    {
        ScalarTimeSeries FlowTimeSeries { get; }

        ScalarTimeSeries StatusTimeSeries { get; }

        ScalarTimeSeries InServiceTimeSeries { get; }

        ScalarTimeSeries InFaultTimeSeries { get; }

        double NominalFlow { get; }

        double MaxFlowCapacity { get; }
    }

    /// <summary>A pumping station and its pumps.</summary>
    public partial interface IWaterPumpStationBase : IEntityBase
    {
        IReadOnlyList<IPump> Pumps { get; }

        ScalarTimeSeries FlowTimeSeries { get; }
    }

    /// <summary>A drinking-water pumping station.</summary>
    public partial interface IWaterPumpStation : IWaterPumpStationBase
    {
    }
}

namespace Lordetro.Aquadvanced.PumpAndEnergyMonitoring.Shared.Service.Dto
{
    /// <summary>An entity whose rainfall pump and energy monitoring shows beside its data.</summary>
    public partial interface IRainfall
    {
        ScalarTimeSeries RainfallTimeSeries { get; }
    }
}

namespace Lordetro.Aquadvanced.PumpAndEnergyMonitoring.Water.Entities
{
    using Lordetro.Aquadvanced.PumpAndEnergyMonitoring.Shared.Service.Dto;

    /// <summary>A waste-water pumping station: its overflow and the rainfall of its area.</summary>
    public partial interface IWasteWaterPumpStation : IWaterPumpStationBase
    {
        ScalarTimeSeries OverflowStateTimeSeries { get; }

        ScalarTimeSeries OverflowFlowTimeSeries { get; }

        IRainfall RainfallEntity { get; }
    }
}

namespace Lordetro.Aquadvanced.PumpAndEnergyMonitoring.Waste.Entities
{
    /// <summary>Marker of the waste-water pump monitoring entities namespace (the module imports it only).</summary>
    public static class WasteWaterEntities
    {
        public const string ProductName = "PumpAndEnergyMonitoring.Waste";
    }
}

namespace Lordetro.Aquadvanced.PumpAndEnergyMonitoring.Shared.Services
{
    /// <summary>Finds the pumping stations shown under a node of the navigation (a module may replace it).</summary>
    public partial interface IPumpAndEnergyMonitoringNavigationService
    {
        IWaterPumpStationBase[] GetStations(Guid parentNodeId);
    }
}

namespace Lordetro.Aquadvanced.PumpAndEnergyMonitoring.Shared
{
    /// <summary>Marker of the shared pump and energy monitoring namespace (the module imports it only).</summary>
    public static class PumpAndEnergyMonitoringShared
    {
        public const string ProductName = "PumpAndEnergyMonitoring";
    }
}

namespace Lordetro.Aquadvanced.Worksites.Application.Management
{
    /// <summary>The configuration of the worksites module handed to the equipment constraint managers.</summary>
    public partial class WorksiteConfiguration
    {
    }
}

namespace Lordetro.Aquadvanced.Communication.Entities
{
    /// <summary>Marker of the communication entities namespace (the module imports it only).</summary>
    public static class CommunicationEntities
    {
        public const string ProductName = "Communication";
    }
}

namespace Lordetro.Aquadvanced.Em2s.Community.Mediation
{
    /// <summary>Marker of the community mediation namespace (the module imports it only).</summary>
    public static class CommunityMediation
    {
        public const string ProductName = "Community";
    }
}

namespace Lordetro.Aquadvanced.Entities.Quantities.Maturation
{
    /// <summary>Marker of the maturation quantities namespace (the module imports it only).</summary>
    public static class MaturationQuantities
    {
        public const string ProductName = "Maturation";
    }
}

namespace Lordetro.Aquadvanced.ModelElements.Model.Wwtp.Simulation.Model.Hydraulic
{
    /// <summary>Marker of the WWTP hydraulic model elements namespace (the module imports it only).</summary>
    public static class WwtpHydraulicModelElements
    {
        public const string ProductName = "WwtpHydraulic";
    }
}

namespace Lordetro.Aquadvanced.ModelElements.Model.Wwtp.Simulation.Model.Hydraulic.Indicators
{
    /// <summary>Marker of the WWTP hydraulic indicators namespace (the module imports it only).</summary>
    public static class WwtpHydraulicIndicators
    {
        public const string ProductName = "WwtpHydraulicIndicators";
    }
}

namespace Lordetro.Aquadvanced.Simulation.Wwtp.Entities.TimeSeries
{
    /// <summary>Marker of the WWTP simulation time series namespace (the module imports it only).</summary>
    public static class WwtpSimulationTimeSeries
    {
        public const string ProductName = "WwtpSimulation";
    }
}

namespace Lordetro.Aquadvanced.Simulation.Wwtp.Services
{
    /// <summary>Marker of the WWTP simulation services namespace (the module imports it only).</summary>
    public static class WwtpSimulationServices
    {
        public const string ProductName = "WwtpSimulationServices";
    }
}
