using System;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Simulation;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Services
{
    /// <summary>
    ///     Défini les méthodes permettant d'enregistrer des transformations pour les séries temporelles.
    /// </summary>
    public interface IFormatterRegistrationService
    {
        /// <summary>
        ///     Enregistre des méthode de transformation de l'affichage pour la série temporelle.
        ///     <para>
        ///         Le stockage de valeur de la série est en m3/h est l'aggrégation des valeurs en moyenne.
        ///         Les métriques de cette série est en m3/s comme son stockage, le référentiel est le même que celui du model par
        ///                                                                                                                                     défaut.
        ///     </para>
        ///     <para>
        ///         En utilisant  <see cref="Register" />, il sera possible d'afficher la valeur comme suit :
        ///         <list type="bullet">
        ///             <item>
        ///                 <see cref="ITimeSeries.TransformStorageToDisplay(double)" /> retourne une valeur en m3/s
        ///             </item>
        ///             <item>
        ///                 <see cref="ITimeSeries.TransformDisplayToStorage(double)" /> retourne une valeur en m3/h
        ///             </item>
        ///             <item>
        ///                 Le paramètre <see cref="TimeSeriesBase.Quantity" /> est mettra a jour automatiquement.
        ///                 Le paramètre AccumulatedQuantity sera mis à null car il n'y a pas de calcul affiché.
        ///                                                                                                             </item>
        ///         </list>
        ///     </para>
        /// </summary>
        /// <param name="timeSeries">La série temporelle</param>
        /// <param name="storageToDisplay">Une méthode de transformation du stockage vers l'affichage</param>
        /// <param name="displayToStorage">Une méthode de transformation de l'affichage vers le stockage</param>
        void Register(ScalarTimeSeries timeSeries, Func<double, double> storageToDisplay, Func<double, double> displayToStorage);

        /// <summary>
        ///     Transforme la valeur d'affichage en valeur de stockage
        /// </summary>
        /// <param name="timeSeries">Série temporelle</param>
        /// <param name="value">Valeur a transformer</param>
        /// <returns>Valeur a stocker, null si la valeur n'est pas définie</returns>
        double? TransformDisplayToStorage(TimeSeriesBase timeSeries, double value);

        /// <summary>
        ///     Transforme la valeur de stockage en valeur d'affichage
        /// </summary>
        /// <param name="timeSeries">Série temporelle</param>
        /// <param name="value">Valeur a transformer</param>
        /// <returns>Valeur a afficher, null si la valeur n'est pas définie</returns>
        double? TransformStorageToDisplay(TimeSeriesBase timeSeries, double value);
    }
}
