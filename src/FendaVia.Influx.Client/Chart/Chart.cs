using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace FendaVia.Influx.Client
{
    /// <summary>
    /// A chart of the client views: groups of series (one vertical area each), the horizon of the observed data
    /// shown, and whether invalid data is shown from the start.
    /// </summary>
    public class Chart : UIElementWithContext, IUIElementContainer
    {
        [Obsolete("For serializer use only", true)]
        public Chart()
        {
            Groups = new Collection<ChartGroup>();
        }

        public Chart(IClientCompositionContext context)
            : base(context)
        {
            Groups = new Collection<ChartGroup>();
        }

        /// <summary>
        /// Gets or sets the groups of the chart, from top to bottom.
        /// </summary>
        public Collection<ChartGroup> Groups { get; set; }

        /// <summary>
        /// Gets or sets how far back from the present time the observed data is shown (none: the client's default).
        /// </summary>
        public TimeSpan? ObservedHorizon { get; set; }

        /// <summary>
        /// Gets or sets whether the invalid data is shown when the chart opens.
        /// </summary>
        public bool DisplayInvalidData { get; set; }

        UIElement[] IUIElementContainer.Children => Groups.Cast<UIElement>().ToArray();
    }
}
