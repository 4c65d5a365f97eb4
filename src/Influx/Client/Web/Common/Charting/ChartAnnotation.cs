namespace FendaVia.Influx.Client
{
    /// <summary>
    /// Base of the annotations drawn on a chart group (horizontal or vertical lines and ranges); <see cref="Type"/>
    /// tells the client which kind it is.
    /// </summary>
    public abstract class ChartAnnotation
    {
        protected ChartAnnotation()
        {
            Type = GetType().Name;
        }

        /// <summary>
        /// Gets the kind of annotation (its class name).
        /// </summary>
        public string Type { get; }
    }
}
