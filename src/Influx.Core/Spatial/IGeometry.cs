using FendaVia.Em2s;

namespace FendaVia.Influx.Spatial
{
    /// <summary>
    ///     This interface describes a geometry (i.e an object that is spatially located).
    /// </summary>
    public interface IGeometry
    {
        /// <summary>
        /// Only a center is exposed; extent or shape is not part of this contract.
        /// </summary>
        Location Center { get; }
    }
}
