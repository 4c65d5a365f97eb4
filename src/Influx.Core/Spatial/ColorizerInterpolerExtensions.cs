/*
 * Applies extrema to an interpoler only when they are present and isValid returns true, otherwise
 * leaving its range unchanged, and returns the same instance so calls can chain.
 */
namespace FendaVia.Influx.Spatial
{
    public static class ColorizerInterpolerExtensions
    {
        public static ColorizerInterpoler WithExtrema(this ColorizerInterpoler colorizerInterpoler, NumericalExtrema extrema)
        {
            if (extrema?.isValid() == true)
            {
                colorizerInterpoler.SetRangeValue(extrema.Minimum.Value, extrema.Maximum.Value);
            }
            
            return colorizerInterpoler;
        }
    }
}
