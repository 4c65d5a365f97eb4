using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using System;
using System.Collections.Generic;
using FendaVia.Em2s.Validation;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Entities;

/// <summary>
/// Represents a sewer model infrastructure.
/// </summary>
[InterfaceDataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
public interface ISewerModel : IInfluxEntity
{
    /// <summary>
    /// The result is for the given time; formatting of sample values is left to the passed
    /// converter.
    /// </summary>
    SewerSection[] ConvertToSewerItems(NetworkLink[] links, DateTime time, IFormattedDataSampleConverter dataSampleConverter);

    /// <summary>
    /// Validates the current sewer model configuration
    /// </summary>
    void ValidateSewerConfiguration(IEntityBase[] entities, ICollection<ObjectValidationError> errors);
}
