/*
 * Entity row linking a data container id to a time-series Guid, keyed by a database-generated
 * integer identity.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace FendaVia.Influx.TimeSeries;
public class SqlTimeSeriesInstance : ITimeSeriesInstance
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }

    public int DataContainerId { get; set; }

    public Guid TimeSeriesId { get; set; }
}
