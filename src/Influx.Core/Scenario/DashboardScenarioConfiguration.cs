namespace FendaVia.Influx.Scenario
{
    /// <summary>
    ///     The scenario settings a dashboard's content holds (read by <see cref="IScenarioViewService"/>).
    ///     Its members come with the scenario view service that fills them (no caller reads any yet).
    /// </summary>
    public partial class DashboardScenarioConfiguration
    {
    }
}
