namespace FendaVia.Influx.Client
{
    using FendaVia.Em2s.TimeSeries;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Widget containing a list of time series widget
    /// </summary>
    public class TextListWidget : Widget
    {
        /// <summary>
        /// Select is deferred, so each enumeration of Sources wraps the time series again. Later
        /// changes to the list show up as well.
        /// </summary>
        public TextListWidget(IClientCompositionContext context, IList<ScalarTimeSeries> sources)
            : base(context)
        {
            this.Sources = sources.Select(x => new ClientTimeSeries<double>(x));
        }

        /// <summary>
        /// Gets the sources.
        /// </summary>
        /// <value>
        /// The sources.
        /// </value>
        public IEnumerable<ClientTimeSeries<double>> Sources
        {
            get;
        }
    }
}
