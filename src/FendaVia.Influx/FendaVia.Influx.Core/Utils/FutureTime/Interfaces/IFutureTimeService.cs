/*
 * Declares a single test of whether a given DateTime counts as future time.
 */
using System;

namespace FendaVia.Influx.Utils.FutureTime;

public interface IFutureTimeService
{
    bool IsFutureTime(DateTime dateTime);
}
