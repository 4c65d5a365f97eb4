/*
 * Holds a set of return period curves and ranks an observed rainfall accumulation against them.
 * Each ReturnPeriodInputs group is one labelled curve of (period, accumulation) points, and
 * EventPeriodIndicator lists the event periods that PeriodReference may use. Validate requires at
 * least one curve and one event period, and requires a nonzero PeriodReference to be in that list.
 * ComputeReturnPeriodRank finds or interpolates each curve's accumulation at the observed period,
 * keeps the curves the observation exceeds, and returns one of them. The deserialization hook
 * recreates both collections before members are read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.Sql;
using FendaVia.Influx.Execution;
using Lordetro.Em2s.Application.TimeSeries;


namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// A return period.
    /// </summary>
    [DataContract(Namespace = Consts.XmlNamespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ReturnPeriod))]
    public class ReturnPeriod : IContextualValidatableObject
    {
        /***************************************************/
        /****              Constructors                 ****/
        /***************************************************/

        public ReturnPeriod()
        {
            // Both collections start empty, so Validate reports errors until the user fills them.
            Inputs = new Collection<ReturnPeriodInputs>();
            EventPeriodIndicator = new ObservableCollection<TimeSpan>();
        }


        /***************************************************/
        /****              Properties                   ****/
        /***************************************************/

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Inputs))]
        public Collection<ReturnPeriodInputs> Inputs { get; set; }

        /// <summary>
        /// A zero value counts as unset, so Validate does not require it to be in
        /// EventPeriodIndicator.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.PeriodReference))]
        public TimeSpan PeriodReference { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.EventPeriodIndicator))]
        public ObservableCollection<TimeSpan> EventPeriodIndicator { get; set; }


        /***************************************************/
        /****                Methods                    ****/
        /***************************************************/

        public void Validate(IObjectValidationContext context)
        {
            if (Inputs.Count == 0)
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, StringHelper.FormatInvariantCulture(EntitiesResources.EmptyCollection, EntitiesResources.Inputs)));
            }

            if (EventPeriodIndicator.Count == 0)
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, StringHelper.FormatInvariantCulture(EntitiesResources.EmptyCollection, EntitiesResources.EventPeriodIndicator)));
            }

            // Only a nonzero reference must match an entry exactly, for example 01:00:00 when the
            // list holds 00:30:00 and 01:00:00.
            if (PeriodReference != TimeSpan.Zero && !EventPeriodIndicator.Contains(PeriodReference))
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, EntitiesResources.PeriodReferenceNotDefined));
            }
        }

        /// <summary>
        /// For each curve, uses the point at exactly accumulationPeriod, or else linearly
        /// interpolates between the nearest points below and above it. The curve is kept when that
        /// accumulation is strictly below the observed one. Of the kept labels, it returns the last
        /// one after sorting by Period and then Accumulation. If none is kept, it returns a default
        /// RankLabel.
        /// </summary>
        public RankLabel ComputeReturnPeriodRank(double accumulation, TimeSpan accumulationPeriod)
        {
            // Both inputs must be greater than zero, and ValidationHelper checks this before any
            // curve is read.
            ValidationHelper.IsGreaterThan(accumulation, 0);
            ValidationHelper.IsGreaterThan(accumulationPeriod, TimeSpan.Zero);

            List<RankLabel> rankLabels = new List<RankLabel>();

            // The loop index i is passed into RankLabel, so each label records the position of its
            // curve in Inputs.
            for (int i = 0; i < Inputs.Count; i++)
            {

                ReturnPeriodInputs inputs = Inputs[i];

                //Search '=' part 
                ReturnPeriodInput input = inputs.Inputs.SingleOrDefault(e => e.AccumulationPeriod == accumulationPeriod);
                // A curve whose points are all below, or all above, the requested period has no
                // pair to interpolate between, so input stays null and that curve is skipped.
                if (input == null)
                {
                    //else we compute a interpolation or extrapolation 
                    ReturnPeriodInput lowerInput = inputs.Inputs.OrderBy(e => e.AccumulationPeriod)
                                                                .ThenBy(e => e.Accumulation)
                                                                .LastOrDefault(e => e.AccumulationPeriod < accumulationPeriod);
                    ReturnPeriodInput upperInput = inputs.Inputs.OrderBy(e => e.AccumulationPeriod)
                                                                .FirstOrDefault(e => e.AccumulationPeriod > accumulationPeriod);

                    if (lowerInput != null && upperInput != null)
                    {
                        // Linear interpolation in seconds. Example: lower point 3600 s → 10, upper
                        // point 7200 s → 20, requested 5400 s: ((10−20)·5400 + (20·3600 −
                        // 10·7200)) / (3600 − 7200) = −54000 / −3600 = 15. At either end point the
                        // formula returns that point's own accumulation.
                        double a = ((lowerInput.Accumulation - upperInput.Accumulation) * accumulationPeriod.TotalSeconds
                                + (upperInput.Accumulation * lowerInput.AccumulationPeriod.TotalSeconds
                                - lowerInput.Accumulation * upperInput.AccumulationPeriod.TotalSeconds))
                                / (lowerInput.AccumulationPeriod.TotalSeconds - upperInput.AccumulationPeriod.TotalSeconds);

                        input = new ReturnPeriodInput
                        {
                            Accumulation = a,
                            AccumulationPeriod = accumulationPeriod
                        };
                    }
                }

                // Strict comparison: an observation equal to the curve's accumulation does not
                // exceed it, so that curve is not ranked.
                if (input != null && input.Accumulation < accumulation)
                {
                    rankLabels.Add(new RankLabel(i, inputs.Label, input.Accumulation, input.AccumulationPeriod));
                }
            }

            if (rankLabels.Any(e=>e.Accumulation<accumulation))
            {
                // LastOrDefault after the ascending sort picks the label with the greatest Period,
                // and on equal Period the greatest Accumulation.
                return rankLabels.OrderBy(e => e.Period).ThenBy(e => e.Accumulation).LastOrDefault();
            }
            else
            {
                // A default RankLabel means that no curve was exceeded.
                return new RankLabel();
            }
        }

        /// <summary>
        /// The data contract serializer does not run the constructor, so the collections are
        /// created here before the serialized items are read into them.
        /// </summary>
        [OnDeserializing]
        void OnDeserializing(StreamingContext context)
        {
            Inputs = new Collection<ReturnPeriodInputs>();
            EventPeriodIndicator = new ObservableCollection<TimeSpan>();
        }
    }
}
