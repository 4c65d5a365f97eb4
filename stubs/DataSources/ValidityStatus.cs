// Stand-in for the Em2s platform's web API validity helpers (Lordetro.Em2s.Application.Web.API.Abstractions.TimeSeries):
// the validity status a client shows for a sample (valid / invalid, by user, reconstructed, empty).
using FendaVia.Em2s.TimeSeries;

namespace Lordetro.Em2s.Application.Web.API.Abstractions.TimeSeries
{
    public static class ValidityStatusHelper
    {
        /// <summary>The validity status of a sample; a missing (or no) sample is empty.</summary>
        public static DataSampleValidityStatus GetValidityStatus(this IDataSample sample)
        {
            if (sample == null || sample.IsMissing)
            {
                return DataSampleValidityStatus.Empty;
            }
            return sample.Status.GetValidityStatus(sample.IsValid);
        }

        /// <summary>The validity status of a sample of that status and validity.</summary>
        public static DataSampleValidityStatus GetValidityStatus(this DataSampleStatus status, bool isValid)
        {
            if (isValid)
            {
                if (status == DataSampleStatus.User)
                {
                    return DataSampleValidityStatus.ValidUser;
                }
                if (status == DataSampleStatus.Reconstructed || status == DataSampleStatus.Estimated)
                {
                    return DataSampleValidityStatus.ValidReconstructed;
                }
                return DataSampleValidityStatus.Valid;
            }
            return status == DataSampleStatus.User ? DataSampleValidityStatus.InvalidUser : DataSampleValidityStatus.Invalid;
        }

        /// <summary>The status of the riskiest sample: invalid if one is invalid, with the status of highest priority.</summary>
        public static DataSampleValidityStatus GetMergedValidityStatus<T>(this IEnumerable<DataSample<T>> dataSamples)
        {
            var samples = dataSamples?.Where(s => s != null).ToList() ?? new List<DataSample<T>>();
            if (samples.Count == 0)
            {
                return DataSampleValidityStatus.Valid;
            }
            bool isValid = samples.All(s => s.IsValid);
            var status = DataSampleStatus.FromPriority(samples.Min(s => s.Status.Priority));
            if (status == DataSampleStatus.Raw && samples.Any(s => s.Status == DataSampleStatus.Reconstructed))
            {
                status = DataSampleStatus.Reconstructed;
            }
            return status.GetValidityStatus(isValid);
        }
    }
}
