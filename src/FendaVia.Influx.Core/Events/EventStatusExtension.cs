namespace FendaVia.Influx.Events
{
    public static class EventStatusExtension
    {
        /// <summary>
        /// Reports whether the status equals any of the listed ones; for example, New.Is(Confirmed,
        /// New) is true.
        /// </summary>
        public static bool Is(this EventStatus actualStatus, params EventStatus[] expectedStatuses)
        {
            // With no expected statuses passed, the loop never runs and the result is false.
            foreach (var expectedStatus in expectedStatuses)
            {
                if (expectedStatus == actualStatus)
                    return true;
            }
            return false;
        }
    }
}
