/*
 * Converts a raw integer to PCAGroupType with Enum.ToObject, which does no range check, so
 * undefined values are returned unchanged.
 */
using System;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities
{
    public static class PCAGroupTypeParser
    {
        public static PCAGroupType ParseInt( int value )
        {
            return (PCAGroupType) Enum.ToObject( typeof( PCAGroupType ), value );
        }
    }
}
