/*
 * Collects imported samples per import series and marks samples invalid by running that series'
 * validators on them. Series passed to the constructor start with empty lists, and AddSample
 * creates lists on demand. GetValues and GetAllSamples return arrays built from those lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx;

internal class ColumnSamples
{
	private readonly Dictionary<DataImportSeriesBase, List<DataImportedDataSample>> dictionary;
	public ColumnSamples(IEnumerable<DataImportSeriesBase> series)
	{
		dictionary = new Dictionary<DataImportSeriesBase, List<DataImportedDataSample>>();
		foreach (DataImportSeriesBase s in series)
		{
			// Dictionary.Add throws if the same series is passed twice.
			dictionary.Add(s, new List<DataImportedDataSample>());
		}
	}

	public void AddSample(DataImportSeriesBase series, DataImportedDataSample sample)
	{
		if (!dictionary.ContainsKey(series))
		{
			dictionary.Add(series, new List<DataImportedDataSample>());
		}

		dictionary[series].Add(sample);
	}

	public void Validate(DataImportSeriesBase series)
	{
		var samples = GetValues(series);
		var samplesInputs = new TimeSeriesInputsDataSamplesBuilder().Build();
		// ValidateInternal is non-public, so it is reached by reflection. Each validator must
		// derive from ValidatorBase<double>, or Invoke throws.
		var MI_validate = typeof(ValidatorBase<double>).GetMethod("ValidateInternal", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(TimeSeriesInputsDataSamples), typeof(DataSampleValidation<double>), typeof(IValidationContext) }, null);

		var validatorsExceptFaults = series.TimeSeries.Validators.Where(e => e is not ScalarFaultValidator);
		foreach (var s in samples)
		{
			var sample = new DataSampleValidation<double>(InfluxDataSampleHelper.CreateRaw(s.UTCTime, s.Value, true, DataSampleQuality.Good));
			foreach (var validator in validatorsExceptFaults)
			{
				// This only clears IsValid, so a sample that any one non-fault validator rejects
				// stays invalid.
				if (!(bool)MI_validate.Invoke(validator, new object[] { samplesInputs, sample, new ValidationContext() }))
				{
					s.IsValid = false;
				}
			}
		}
	}

	public DataImportedDataSample[] GetValues(DataImportSeriesBase series)
	{
		if (!dictionary.ContainsKey(series))
		{
			// An unknown series yields an empty array rather than an error.
			return new DataImportedDataSample[0];
		}

		return dictionary[series].ToArray();
	}

	public DataImportedDataSample[] GetAllSamples()
	{
		return dictionary.SelectMany(e => e.Value).ToArray();
	}

	private class ValidationContext : IValidationContext
	{
		public ValidationContext()
		{
		}
	}
}
