namespace FendaVia.Influx;

/// <summary>
/// Not found exception, thrown when an object is missing from the service.
/// </summary>
public class NotFoundException : Exception
{
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="entity">missing object</param>
    public NotFoundException(string entity) : base(entity + " is missing")
    {

    }
}
