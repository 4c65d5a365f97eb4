/*
 * Models an editing form as named groups of items; each item points at time series and can be
 * limited to dates where a conditional series applies. DataEditForm flattens the items' series for
 * querying and for copying. During validation it reports each scalar series that appears more than
 * once in the form. DataEditFormItem sets the contract for item kinds. DataEditFormTimeSeriesItem
 * wraps one series held through an entity reference and falls back to that series' name and
 * description when its own are blank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx
{
	[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
	[LocalizableDisplayName(typeof(SystemResourcesUI), "DataEditForm")]
	public sealed class DataEditForm : InfluxEntity
	{
		public DataEditForm()
		{
			Groups = new List<DataEditFormGroup>();
		}

		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(SystemResourcesUI), "IsTypeColumnHidden")]
		public bool IsTypeColumnHidden { get; set; }

		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(SystemResourcesUI), "Groups")]
		public List<DataEditFormGroup> Groups { get; set; }

		public IReadOnlyList<ScalarTimeSeries> GetScalarTimeSeries()
		{
			// Filters to ScalarTimeSeries across every group and item. This also drops the null
			// entry that an item with no series contributes.
			return Groups.SelectMany(group => group.Items.SelectMany(item => item.GetTimeSeries().OfType<ScalarTimeSeries>())).ToList();
		}

		public IReadOnlyList<TimeSeriesBase> GetTimeSeriesToCopy()
		{
			// Unlike GetScalarTimeSeries, this keeps every series type that each item chooses to
			// copy.
			return Groups.SelectMany(group => group.Items.SelectMany(item => item.GetTimeSeriesToCopy())).ToList();
		}

		protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
		{
			base.OnValidate(context);

			// Groups by the default equality of ScalarTimeSeries, so a series used in three items
			// yields one error, not two.
			var duplicates = GetScalarTimeSeries().GroupBy(x => x).Where(group => group.Count() > 1).ToList();
			foreach (var duplicate in duplicates)
			{
				context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, EntitiesResources.ErrorDuplicationMessage.FormatCurrentCulture("ScalarTimeSeries " + duplicate.Key.Name)));
			}
		}
	}

	[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
	[LocalizableDisplayName(typeof(SystemResourcesUI), "DataEditFormGroup")]
	public sealed class DataEditFormGroup : IContextualValidatableObject
	{
		public DataEditFormGroup()
		{
			Items = new List<DataEditFormItem>();
		}

		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(SystemResourcesUI), "Name")]
		public string Name { get; set; }

		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(SystemResourcesUI), "Data")]
		[System.ComponentModel.DataAnnotations.Required]
		public List<DataEditFormItem> Items { get; set; }

		public void Validate(IObjectValidationContext context)
		{
		}
	}

	[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0", Name = "DataEditFormItem")]
	public abstract class DataEditFormItem
	{
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(SystemResourcesUI), "Name")]
		public string Name { get; set; }

		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(SystemResourcesUI), "DisplayCondition")]
		public ValueConditionalTimeSeries ConditionalTimeSeries { get; set; }

		public abstract string GetTypeName();

		public abstract string GetName();

		public abstract string GetDescription();

		public abstract string GetEntityPath();
		public abstract IReadOnlyList<TimeSeriesBase> GetTimeSeries();
		public abstract IReadOnlyList<TimeSeriesBase> GetTimeSeriesToCopy();
		/// <summary>
		/// Pairs affected scalar series with an optional factor for the given series; the
		/// time-series item below returns an empty list.
		/// </summary>
		public abstract IReadOnlyList<(ScalarTimeSeries series, int? factor)>GetImpactedTimeSeriesAndValues(TimeSeriesBase timeSeries);

		public virtual bool IsConditionFullfilled(DateTime date)
		{
			// With no condition the item always applies; otherwise IsApplicable decides for that
			// date.
			return ConditionalTimeSeries == null || ConditionalTimeSeries.IsApplicable(date);
		}
	}

	[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
	[LocalizableDisplayName(typeof(SystemResourcesUI), "DataEditFormTimeSeriesItem")]
	public sealed class DataEditFormTimeSeriesItem : DataEditFormItem, IContextualValidatableObject
	{
		public DataEditFormTimeSeriesItem()
		{
			// Created up front because TimeSeries reads and writes through this reference's
			// Instance.
			TimeSeriesReference = new EntityReference<TimeSeriesBase>();
		}

		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(SystemResourcesUI), "Description")]
		public string Description { get; set; }

		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(SystemResourcesUI), "Type")]
		public string Type { get; set; }

		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(SystemResourcesUI), "Minimum")]
		public double? Minimum { get; set; }

		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(SystemResourcesUI), "Maximum")]
		public double? Maximum { get; set; }

		[System.ComponentModel.DataAnnotations.Required]
		[ShowTimeSeriesInHierarchy]
		public TimeSeriesBase TimeSeries
		{
			get
			{
				return TimeSeriesReference.Instance;
			}

			set
			{
				TimeSeriesReference.Instance = value;
			}
		}

		[DataMember(Name = "TimeSeries")]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(SystemResourcesUI), "Series")]
		public EntityReference<TimeSeriesBase> TimeSeriesReference { get; set; }

		public override string GetTypeName()
		{
			// Fallback chain: a blank Type uses GetName, which uses the series name when Name is
			// blank. With neither set and no series, the result is null.
			return string.IsNullOrWhiteSpace(Type)
				? GetName()
				: Type;
		}

		public override string GetName()
		{
			return !string.IsNullOrWhiteSpace(Name) ? Name : TimeSeries?.Name;
		}

		public override string GetDescription()
		{
			return !string.IsNullOrWhiteSpace(Description) ? Description : TimeSeries?.Description;
		}

		public override string GetEntityPath()
		{
			var timeSeries = TimeSeries;
			return timeSeries == null
				? null
				: timeSeries.GetInfluxFullName();
		}

		public override IReadOnlyList<TimeSeriesBase> GetTimeSeries()
		{
			// Always holds one element, and that element is null when no series is assigned.
			return new List<TimeSeriesBase> { TimeSeries };
		}

		public override IReadOnlyList<TimeSeriesBase> GetTimeSeriesToCopy()
		{
			// This item copies exactly the series it shows.
			return GetTimeSeries();
		}

		public override IReadOnlyList<(ScalarTimeSeries series, int? factor)> GetImpactedTimeSeriesAndValues(TimeSeriesBase timeSeries)
		{
			return new List<(ScalarTimeSeries series, int? factor)>();
		}

		public void Validate(IObjectValidationContext context)
		{
			// Checked only when both bounds are set. Equal bounds such as 5 and 5 also fail
			// because the test is >=.
			if (Minimum >= Maximum && Minimum.HasValue && Maximum.HasValue)
			{
				context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, EntitiesResources.MaximumMinimumError));
			}

			// A display condition with no condition values is rejected.
			if (ConditionalTimeSeries != null && !ConditionalTimeSeries.ConditionValue.Any())
			{
				context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, EntitiesResources.AtLeastOneConditionalValueError));			}
		}
	}
}
