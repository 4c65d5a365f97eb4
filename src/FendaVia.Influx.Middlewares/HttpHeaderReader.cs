/*
 * Reads one HTTP header and turns its single value into a typed result through a parser the caller
 * supplies. Failures are traced before they are rethrown.
 */
using System;
using System.Diagnostics;
using Microsoft.AspNetCore.Http;
using FendaVia.Em2s;

namespace FendaVia.Influx.Middlewares
{
    public static class HttpHeaderReader
    {
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        public static T ReadSingleData<T>(IHeaderDictionary headers, string headerKey, Func<string, T> parseHeaderValue)
        {
            // Null headers or a missing key return default(T), which is null for int?.
            if (headers != null && headers.TryGetValue(headerKey, out var stringValues))
            {
                try
                {
                    // If this count check throws, the failure is traced with the number of values
                    // found and then rethrown unchanged.
                    ValidationHelper.AreEqual(stringValues.Count, 1);
                }
                catch
                {
                    TraceSource.TraceError($"HTTP header '{headerKey}' is expected to have only one value ({stringValues.Count} value(s) found)");
                    throw;
                }

                try
                {
                    return parseHeaderValue(stringValues[0]);
                }
                catch (Exception ex)
                {
                    TraceSource.TraceError($"HTTP header '{headerKey}' parsing failed: " + ex.Message);
                    throw;
                }
            }

            return default(T);
        }
    }
}
