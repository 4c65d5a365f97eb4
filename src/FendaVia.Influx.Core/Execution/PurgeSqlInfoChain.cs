using System;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Purge commands run in order (e.g. the samples of the forecasts, then the forecasts); the chain stops at the
    /// first failing command.
    /// </summary>
    public class PurgeSqlInfoChain
    {
        public PurgeSqlInfoChain(params PurgeSqlCommand[] orderedPurgeSqlInfo)
        {
            OrderedPurgeSqlInfo = orderedPurgeSqlInfo ?? Array.Empty<PurgeSqlCommand>();
        }

        public PurgeSqlCommand[] OrderedPurgeSqlInfo { get; }
    }
}
