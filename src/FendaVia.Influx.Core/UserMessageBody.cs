/*
 * Builds a user message from a template whose Body is a composite format string and whose Inputs
 * supply one scalar time series per placeholder index, in order. GetParametersCount takes the
 * highest placeholder index plus one. Validate only warns when that count differs from the number
 * of inputs, but GetMessage throws. GetMessage fills each placeholder with either the sample at
 * endTime or an aggregate over the window, writes "---" where no value exists, and formats with
 * the current culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s;
using FendaVia.Influx.TimeSeries;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Globalization;

namespace FendaVia.Influx
{
	[DataContract(Namespace = "http://schemas.fendavia.example/influx/1.0.0")]
	[LocalizableDisplayName(typeof(SystemResourcesUI), "UserMessageBody")]
	public class UserMessageBody : IContextualValidatableObject
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public UserMessageBody()
		{
			// Initialize
			Inputs = new Collection<UserMessageBodyInput>();
		}

		#region Public Properties
		/// <summary>
		/// Message body
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(SystemResourcesUI), "Body")]
		public string Body { get; set; }

		/// <summary>
		/// Inputs
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(SystemResourcesUI), "Inputs")]
		public Collection<UserMessageBodyInput> Inputs { get; set; }
		#endregion

		/// <summary>
		/// Validate
		/// </summary>
		/// <param name="context">Object validation context</param>
		public virtual void Validate(IObjectValidationContext context)
		{
			// Check the parameters count
			if (GetParametersCount() != Inputs.Count)
			{
				context.AddError(new ObjectValidationError(ObjectValidationErrorType.Warning, SystemResources.InvalidParamertsCount));
			}
		}
		#region Internal Methods

		/// <summary>
		/// Get parameters count
		/// </summary>
		/// <returns>Parameters count</returns>
		internal int GetParametersCount()
		{
			List<int> parameters = [];

			if (string.IsNullOrWhiteSpace(Body))
			{
				return 0;
			}

			// Matches braces that start with digits, such as "{0}", "{1:F2}" or "{2,8}".
			foreach (Match match in Regex.Matches(Body, @"\{\d+[^\{\}]*\}"))
			{
				// Drops the surrounding braces, so "{1:F2}" becomes "1:F2".
				string text = match.Value[1..^1];

				int parameter = 0;

				if (text.IndexOfAny(new char[] { ':', ',' }) >= 0)
				{
					// Keeps only the index before any format or alignment part: "1:F2" gives 1 and
					// "2,8" gives 2.
					parameter = int.Parse(text.Split(new char[] { ':', ',' }, StringSplitOptions.RemoveEmptyEntries)[0], CultureInfo.InvariantCulture);
				}
				else
				{
					parameter = int.Parse(text, CultureInfo.InvariantCulture);
				}

				parameters.Add(parameter);
			}

			if (parameters.Count > 0)
			{
				// The count is the highest index plus one, not the number of placeholders: "{0}
				// {2}" gives 3, so three inputs are required even though index 1 is never shown.
				return parameters.Max(c => c) + 1;
			}

			return 0;
		}

		/// <summary>
		/// Get messages
		/// </summary>
		/// <returns>Message</returns>
		internal string GetMessage(bool allowAggregation, DateTime startTime, DateTime endTime)
		{
			int nbParameters = GetParametersCount();

			if (nbParameters != Inputs.Count)
			{
				// A mismatch here would make string.Format fail or leave values unused, so it is
				// rejected before any data is read.
				throw new InvalidOperationException(SystemResources.InvalidParamertsCount);
			}

			if (nbParameters == 0)
			{
				return Body;
			}

			List<object> parameters = [];
			foreach (UserMessageBodyInput input in Inputs)
			{
				DataSample<double> result = null;
				// Without aggregation, or for a current-value input, the sample at endTime is
				// used.
				if (!allowAggregation || (input.InputDataType == UserMessageBodyInputType.CurrentValue))
				{
					result = input.TimeSeries.GetDataSample(endTime);
				}
				else
				{
					// The interval equals the whole window, and only valid, non-missing aggregates
					// are kept.
					var aggXXs = InfluxDataSampleHelper.AggregateDataSamples(startTime, endTime, endTime - startTime, ConvertToAggregationFunction(input.InputDataType), input.TimeSeries.GetDataSamples(startTime, endTime))
						.Where(c => c.IsValidAndNotMissing()).ToArray();

					if (aggXXs.Length > 0)
					{
						result = aggXXs.Last();
					}
				}

				if (result != null && result.IsNotMissing())
				{
					parameters.Add(result.Value);
				}
				else
				{
					// A missing value is shown as "---" instead of a number.
					parameters.Add("---");
				}
			}

			// Values are formatted with the current culture, so decimal separators follow the
			// caller's settings.
			return string.Format(CultureInfo.CurrentCulture, Body, [.. parameters]);
		}

		#endregion

		/// <summary>
		/// Convert to aggregation function
		/// </summary>
		/// <param name="aggregation">Aggregation</param>
		/// <returns>Converted aggregation</returns>
		private static AggregationFunction ConvertToAggregationFunction(UserMessageBodyInputType aggregation)
		 => aggregation switch
		 {
			 UserMessageBodyInputType.Min => AggregationFunction.Min,
			 UserMessageBodyInputType.Max => AggregationFunction.Max,
			 UserMessageBodyInputType.Sum => AggregationFunction.Sum,
			 UserMessageBodyInputType.Avg => AggregationFunction.Avg,
			 _ => throw new NotSupportedException()
		 };
	}
}
