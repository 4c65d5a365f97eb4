namespace FendaVia.Influx
{
    using System;

    /// <summary>
    /// Finds the time zones the clients name by their Windows identifier (e.g. "Romance Standard Time"), also on
    /// systems whose time zones are known by their IANA identifier.
    /// </summary>
    public class ClientTimeZoneService : IClientTimeZoneService
    {
        public TimeZoneInfo GetWindowsTimeZone(string timeZoneIdentifier)
        {
            if (string.IsNullOrWhiteSpace(timeZoneIdentifier))
            {
                throw new ArgumentNullException(nameof(timeZoneIdentifier));
            }

            if (TimeZoneInfo.TryFindSystemTimeZoneById(timeZoneIdentifier, out var timeZone))
            {
                return timeZone;
            }

            if (TimeZoneInfo.TryConvertWindowsIdToIanaId(timeZoneIdentifier, out var ianaId)
                && TimeZoneInfo.TryFindSystemTimeZoneById(ianaId, out timeZone))
            {
                return timeZone;
            }

            if (TimeZoneInfo.TryConvertIanaIdToWindowsId(timeZoneIdentifier, out var windowsId)
                && TimeZoneInfo.TryFindSystemTimeZoneById(windowsId, out timeZone))
            {
                return timeZone;
            }

            throw new TimeZoneNotFoundException("Unknown time zone '" + timeZoneIdentifier + "'.");
        }
    }
}
