/*
 * Query payloads sent from the web layer: the base carries a time context and an optional entity
 * id, the derived query adds one or several data sources, and the interval query adds a start and
 * end time.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Client;
using Lordetro.Em2s.Application.TimeSeries;
using DataSource = Lordetro.Em2s.Application.TimeSeries.DataSource;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Em2sExtensions.Queries
{
    public class WebDataQuery : WebDataQueryBase
    {
        public DataSource DataSource { get; set; }
        public DataSource[] DataSources { get; set; }


        public WebDataQuery()
        {
        }
    }

    /// <summary>
    /// The serializer calls the getter of the static KnownTypes property, whose list is computed
    /// from the two seed types on first access and then cached.
    /// </summary>
    [KnownType("get_KnownTypes")]
    public abstract class WebDataQueryBase
    {
        public TimeContext TimeContext { get; set; } = new();

        public WebDataQueryBase()
        {
        }

        public Guid? EntityId { get; set; }

        private static Type[] knownTypes;
        private static Type[] KnownTypes => knownTypes ??= TypeLoaderHelper.GetKnownTypes(new Type[]
        {
            typeof(DataSource),
            typeof(WebDataQueryBase)
        });

        /// <summary>
        /// Throws ArgumentNullException named NodeEntityId when EntityId has no value.
        /// </summary>
        public void CheckNodeEntityIdNotNull()
        {
            if (!EntityId.HasValue)
                throw new ArgumentNullException("NodeEntityId");
        }
    }

    public class WebIntervalQuery : WebDataQuery
    {
        public WebIntervalQuery()
        {
        }

        public WebIntervalQuery(DateTime startTime, DateTime endTime)
        {
            EndTime = endTime;
            StartTime = startTime;
        }


        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
