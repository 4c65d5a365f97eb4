using System;
using FendaVia.Influx;
using FendaVia.Em2s;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Service allowing to get Quantity
    /// </summary>
    public interface IQuantityService
    {
        /// <summary>
        /// Gets an Quantity
        /// </summary>
        /// <param name="quantity">The Quantity to get</param>
        /// <remarks>
        /// This method think a standard quantity always exists.
        /// If null is returned, this means something is wrong in the application.
        /// </remarks>
        /// <returns>Returns the standard quantity.</returns>
        StandardQuantity GetQuantity(StandardQuantities quantity);

        /// <summary>
        /// Gets a Quantity for its id
        /// </summary>
        /// <param name="quantityId">The Quantity ID</param>
        /// <remarks>
        /// This method throws an exception if the entity does not exists.
        /// </remarks>
        /// <returns>Returns the Quantity.</returns>
        Quantity GetQuantity(Guid quantityId);
    }
}
