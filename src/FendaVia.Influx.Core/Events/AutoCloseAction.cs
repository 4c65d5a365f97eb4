namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Enumeration of the possible action to do when automatical closing an event
    /// </summary>
    public enum AutoCloseAction
    {
        /// <summary>
        /// No action
        /// </summary>
        None,

        /// <summary>
        /// Close the event
        /// </summary>
        Close,

        /// <summary>
        /// Discard the event
        /// </summary>
        Discard
    }
}
