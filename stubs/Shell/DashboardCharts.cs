// Stand-in for the Em2s platform's dashboard chart widget settings (Lordetro.Em2s.Application.Dashboard.Widgets.Chart).
namespace Lordetro.Em2s.Application.Dashboard.Widgets.Chart
{
    /// <summary>A label shown on a vertical axis at the given value (e.g. "Open" at 1).</summary>
    public partial class ChartVerticalAxisLabelConfiguration
    {
        public string Title { get; set; }

        public int Value { get; set; }
    }

    /// <summary>How the series drawn on one axis are stacked.</summary>
    public enum ChartStackingType
    {
        None = 0,
        Stacked = 1,
    }
}
