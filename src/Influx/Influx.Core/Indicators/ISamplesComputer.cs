using FendaVia.Influx.Indicators;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    ///     Describes an object that knows how to compute a new <see cref="DataSample{T}" /> from a collection of
    ///     <see cref="DataSample{T}" />s).
    /// </summary>
    public interface ISamplesComputer
    {
        /// <summary>
        ///     Calculs un <see cref="DataSample{T}" /> en fonction d'une collection de <see cref="DataSample{T}" />s). La valeur
        ///     du <see cref="DataSample{T}" /> n'est pas forcément la même que la valeur des entrées passées en paramètres (ex :
        ///     calcul de la moyenne)
        /// </summary>
        /// <param name="context">The list of data samples from which the new sample will be computed.</param>
        /// <returns>The average value from supplied data samples.</returns>
        double? ComputeSamples(IIndicatorComputationContext context);
    }
}
