/*
 * Seeds a configuration with one default gate data coherence model when none exists yet: Configure
 * checks the context's entities and, only if no GateDataCoherenceModel is present, adds one named
 * from a localized resource with a disabled scheduler on a five-minute period.
 */
using System.Linq;

using FendaVia.Em2s.Configuration;
using FendaVia.Em2s;

namespace FendaVia.Influx.Entities.Models.DataCoherenceModels
{
    public class GateDataCoherenceModelAutoConfigurator : IConfigurationVersionAutoConfigurator
    {
        public void Configure(IAutoConfigurationVersionContext context)
        {
            ValidationHelper.IsNotNull(context);

            // Returning early keeps repeated runs from adding a second default model.
            if (context.Entities.GetAll<GateDataCoherenceModel>().Any())
            {
                return;
            }

            GateDataCoherenceModel entity = new GateDataCoherenceModel
            {
                Name = (string)LocalizableString.FromFormatCurrentCulture(EntitiesResources.GateDataCoherenceModel),
                InfluxScheduler = GetDefaultGateDataCoherenceModelScheduler(),
            };

            context.AddEntity(entity);
        }

        internal static InfluxSchedulerConfiguration GetDefaultGateDataCoherenceModelScheduler()
        {
            return new InfluxSchedulerConfiguration
            {
                Enable = false,
                Period = new Em2s.PeriodSpan(5, PeriodSpanUnit.Minute)
            };
        }
    }
}
