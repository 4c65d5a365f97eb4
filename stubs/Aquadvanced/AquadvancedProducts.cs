// Stand-in for the maker's Aquadvanced products the module plugs into (pump and energy monitoring,
// worksites, communication, WWTP simulation, model elements): the contracts the module's entities
// implement and the services it replaces.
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


namespace Lordetro.Aquadvanced.PumpAndEnergyMonitoring.Shared.Services
{
    /// <summary>Finds the pumping stations shown under a node of the navigation (a module may replace it).</summary>
    public partial interface IPumpAndEnergyMonitoringNavigationService
    {
        IWaterPumpStationBase[] GetStations(Guid parentNodeId);
    }
}


namespace Lordetro.Aquadvanced.Worksites.Application.Management
{
    /// <summary>The configuration of the worksites module handed to the equipment constraint managers.</summary>
    public partial class WorksiteConfiguration
    {
    }
}







