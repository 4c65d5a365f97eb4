/*
 * Collects steady-flow diagnostic metrics into six parallel sample lists, one per metric. Each
 * AddFromMetrics call appends one sample with the same time to every list, so equal indexes refer
 * to the same time.
 */
using System.Collections.Generic;
using Models = FendaVia.Influx.Entities.Models;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities
{
    class SteadyFlowMetricsSamples
    {
        public List<DataSample<double>> DryVolumes { get; } = new List<DataSample<double>>();
        public List<DataSample<double>> NightFlows { get; } = new List<DataSample<double>>();
        public List<DataSample<double>> RainVolumes { get; } = new List<DataSample<double>>();
        public List<DataSample<double>> SteadyVolumes { get; } = new List<DataSample<double>>();
        public List<DataSample<double>> TotalVolumes { get; } = new List<DataSample<double>>();
        public List<DataSample<double>> WasteWaterVolumes { get; } = new List<DataSample<double>>();

        public void AddFromMetrics(Models.HydraulicDiagnostic.SteadyFlowMetrics metrics, System.DateTime time)
        {
            DryVolumes.Add(ConvertToSample(metrics.DryVolume, time));
            NightFlows.Add(ConvertToSample(metrics.NightFlow, time));
            RainVolumes.Add(ConvertToSample(metrics.RainVolume, time));
            SteadyVolumes.Add(ConvertToSample(metrics.SteadyVolume, time));
            TotalVolumes.Add(ConvertToSample(metrics.TotalVolume, time));
            WasteWaterVolumes.Add(ConvertToSample(metrics.WasteWaterVolume, time));
        }

        private DataSample<double> ConvertToSample(Models.HydraulicDiagnostic.SteadyFlowMetricValue value, System.DateTime time)
        {
            // A metric without a value becomes a missing sample at that time instead of being
            // skipped, which keeps the lists aligned. Otherwise its value is stored raw with its
            // own validity flag.
            if (!value.HasValue)
            {
                return DataSampleHelper.CreateMissing<double>(time);
            }
            return DataSampleHelper.CreateRaw(time, value.Value.Value, value.IsValid);
        }
    }
}
