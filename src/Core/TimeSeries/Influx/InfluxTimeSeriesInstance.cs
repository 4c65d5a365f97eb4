/*
 * Passes the id through ValidationHelper.IsValidId, then keeps it as the read-only Id.
 */
namespace FendaVia.Em2s.TimeSeries;

public sealed class InfluxTimeSeriesInstance
{
    public InfluxTimeSeriesInstance(int id)
    {
        ValidationHelper.IsValidId(id);

        Id = id;
    }

    public int Id { get; }
}
