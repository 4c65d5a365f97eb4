/*
 * Pumping station entity, described by its time series, type, weir and pumps and by several
 * settable flow-and-volume objects. SetEstimatedFlow works inside a save-changes context.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using Lordetro.Aquadvanced.PumpAndEnergyMonitoring.Water.Entities;
using System;
using System.Collections.Generic;

namespace FendaVia.Influx.Entities;

public interface IPumpingStation : IInfluxEntity
{
    ScalarTimeSeries FlowTimeSeries { get; }
    ScalarTimeSeries MeasuredIncommingFlowTimeSeries { get; }
    PumpingStationType Type { get; }
    ScalarTimeSeries CommunicationFailureTimeSeries { get; }
    Weir Weir { get; }
    /// <summary>
    /// Pumps is a read-only list, while ExternalFlowAndVolumes is a mutable IList.
    /// </summary>
    IReadOnlyList<IPump> Pumps { get; }
    IList<ExternalFlowAndVolumes> ExternalFlowAndVolumes { get; }
    /// <summary>
    /// The flow properties differ in type: ReferenceFlow accepts any FlowAndVolumesBase,
    /// EstimatedFlow a FlowAndVolumes, and the rest EmbeddedFlowAndVolumes.
    /// </summary>
    EmbeddedFlowAndVolumes TheoricalFlow { get; set; }
    FlowAndVolumesBase ReferenceFlow { get; set; }
    FlowAndVolumes EstimatedFlow { get; set; }
    EmbeddedFlowAndVolumes MeasuredOutcomingFlow { get; set; }
    EmbeddedFlowAndVolumes MeasuredIncommingFlow { get; set; }

    void SetEstimatedFlow(IInfluxEntitySaveChangesContext context);
}
