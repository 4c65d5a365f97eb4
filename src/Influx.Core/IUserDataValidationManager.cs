/*
 * Declares a manager of user validation rules for time series. It adds, updates, removes and lists
 * rules by series id, and marks samples valid or invalid over a time window.
 */
using System;

// ReSharper disable once CheckNamespace
namespace FendaVia.Influx.Execution
{
    public interface IUserDataValidationManager
    {
        void Initialize();
        void AddOrUpdateScalarUserInvalidation(ClientUserDataValidationRule rule);
        void RemoveScalarUserInvalidation(Guid[] timeSeriesIds);
        ClientUserDataValidationRule[] GetRules();

        void ChangeDataSamplesValidity(Guid[] timeSeriesIds, DateTime startTime, DateTime endTime, bool isValid);
    }
}
