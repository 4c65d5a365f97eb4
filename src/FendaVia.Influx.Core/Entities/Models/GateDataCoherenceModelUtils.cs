/*
 * Helpers for the data coherence model's sample handling. They merge and sort sample times,
 * compare two samples field by field with order-insensitive tags, and decide from the model's own
 * tags whether a sample was invalidated by another source or had its validity changed since the
 * model tagged it. The action codes and tag names here are shared by all these checks: a sample
 * counts as touched by this model only when it carries one of the two tag names below.
 */
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities.Models
{
    internal static class GateDataCoherenceModelUtils
    {
        /// <summary>
        /// Action codes returned as plain ints: AssignUpdateAction yields only UpdateAction or
        /// RemoveThenAddAction.
        /// </summary>
        internal const int NoAction = 0;
        internal const int RemoveAction = 1;
        internal const int UpdateAction = 2;
        internal const int RemoveThenAddAction = 3;

        /// <summary>
        /// Tag names that mark a sample as handled by the coherence model;
        /// IsSampleTagedByGateDataCoherenceModel looks for either one.
        /// </summary>
        internal const string DataCoherenceInvalidationTag = "consistency_check_invalidation";
        internal const string DataCoherenceSampleAdditionTag = "consistency_check_invalidation_data_added";

        internal const string ValidTagValue = "valid";
        internal const string InvalidTagValue = "invalid";

        internal static List<DateTime> MergeAndOrderDateTimes(IEnumerable<DataSample<double>> seriesSamples, IEnumerable<DateTime> dates)
        {
            // Example: samples at 01:00 and 02:00 with dates 02:00 and 00:00 give 00:00, 01:00,
            // 02:00, because duplicates are dropped before the ascending sort.
            var dateTimes = seriesSamples.Select(s => s.Time).ToList();
            dateTimes.AddRange(dates);

            return dateTimes.Distinct().OrderBy(dt => dt).ToList();
        }

        internal static bool AreSamplesSimilar(DataSample<double> sample, DataSample<double> sampleToCompare)
        {
            // Two missing samples match only on equal time and equal tags; the value and validity
            // of a missing sample are not compared.
            if (sample.IsMissing)
            {
                if (sampleToCompare.IsMissing && sample.Time == sampleToCompare.Time)
                {
                    return sample.Tags.OrderBy(t => t).SequenceEqual(sampleToCompare.Tags.OrderBy(t => t));
                }
                return false;
            }

            if (sampleToCompare.IsMissing)
            {
                return false;
            }

            // do not check if valid, sample can be invalid here for another reason than the consistency check model
            if (sample.Time == sampleToCompare.Time && sample.Value == sampleToCompare.Value && sample.IsValid == sampleToCompare.IsValid)
            {
                // Tags are sorted on both sides first, so the same tags in a different order still
                // count as similar.
                return sample.Tags.OrderBy(t => t).SequenceEqual(sampleToCompare.Tags.OrderBy(t => t));
            }

            return false;
        }

        internal static bool IsInvalidatedByAnotherSourceForTime(DataSample<double> currentSample, DateTime time)
        {
            // True only for an invalid sample at exactly this time that carries neither coherence
            // tag.
            if (currentSample.Time != time)
            {
                return false;
            }

            if (currentSample.IsValid)
            {
                return false;
            }

            if (IsSampleTagedByGateDataCoherenceModel(currentSample))
            {
                return false;
            }

            return true;
        }

        internal static bool HasValidationOnCurrentSampleBeenChangedSinceModelInvalidation(DataSample<double> currentSample, DateTime dateTime)
        {
            if (currentSample.Time != dateTime)
            {
                return false;
            }

            // The invalidation tag wins over the addition tag; any tag value other than "valid"
            // counts as marking the sample invalid.
            var invalidationTag = GetInvalidationTag(currentSample);
            if (invalidationTag is not null)
            {
                // Example: the tag says "invalid" but the sample is now valid, so this returns
                // true.
                return DoesTagValueMarkValidity(invalidationTag.Value) != currentSample.IsValid;
            }

            var additionTag = GetAdditionTag(currentSample);
            // With neither tag present this is false.
            return additionTag is not null && DoesTagValueMarkValidity(additionTag.Value) != currentSample.IsValid;
        }

        internal static bool IsSampleUserAndOnTime(DataSample<double> sample, DateTime time)
        {
            return sample.Time == time && sample.Status == DataSampleStatus.User;
        }

        internal static int AssignUpdateAction(DataSample<double> sample)
        {
            // A missing sample is replaced by removal then addition; a present one is updated in
            // place.
            if (sample.IsMissing)
            {
                return RemoveThenAddAction;
            }

            return UpdateAction;
        }

        internal static bool DoesTagValueMarkValidity(string tagValue)
        {
            return tagValue == ValidTagValue;
        }

        internal static DataSampleTag? GetAdditionTag(DataSample<double> sample)
        {
            return sample.Tags.FirstOrDefault(t => t.Name == DataCoherenceSampleAdditionTag);
        }

        internal static DataSampleTag? GetInvalidationTag(DataSample<double> sample)
        {
            return sample.Tags.FirstOrDefault(t => t.Name == DataCoherenceInvalidationTag);
        }

        internal static bool IsSampleTagedByGateDataCoherenceModel(DataSample<double> sample)
        {
            return sample.Tags.Any(t => t.Name == DataCoherenceSampleAdditionTag || t.Name == DataCoherenceInvalidationTag);
        }
    }
}
