namespace FendaVia.Influx
{
    using System;

    /// <summary>
    /// The interface to transform windows timezone in IANA timezone.
    /// </summary>
    public interface IClientTimeZoneService
    {
        /// <summary>
        /// Gets the windows time zone.
        /// </summary>
        /// <param name="timeZoneIdentifier">The time zone identifier.</param>
        /// <returns>The windows time zone.</returns>
        TimeZoneInfo GetWindowsTimeZone(string timeZoneIdentifier);
    }
}
