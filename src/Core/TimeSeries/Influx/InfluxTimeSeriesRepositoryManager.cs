/*
 * Maps each supported time-series kind to a repository that the injected factory creates on first
 * use. Scalar series get a double repository built from the Double options. Spatial, 2D vector,
 * spatial 2D vector and table series get repositories built from the Binary options, each with its
 * matching binary serializer. GetRepository picks the repository from the runtime type of the
 * series and casts it to the caller's value type. A series of any other type raises
 * NotSupportedException.
 */
using Microsoft.Extensions.Options;
using FendaVia.Em2s.TimeSeries.DataSamples;
using FendaVia.Em2s.TimeSeries.Sql;

namespace FendaVia.Em2s.TimeSeries;

public class InfluxTimeSeriesRepositoryManager : ITimeSeriesRepositoryManager
{
    private readonly IInfluxTimeSeriesRepositoryFactory factory;

    /// <summary>
    /// Each Lazy is created in the constructor, but its repository is built only when GetRepository
    /// first asks for that kind, and it is then reused.
    /// </summary>
    private readonly Lazy<ITimeSeriesRepository<double>> doubleRepository;
    private readonly Lazy<ITimeSeriesRepository<SpatialField>> spatialFieldRepository;
    private readonly Lazy<ITimeSeriesRepository<SpatialVector2DField>> spatialVector2DFieldRepository;
    private readonly Lazy<ITimeSeriesRepository<Vector2D>> vector2DFieldRepository;
    private readonly Lazy<ITimeSeriesRepository<TableField>> tableFieldRepository;

    public InfluxTimeSeriesRepositoryManager(IInfluxTimeSeriesRepositoryFactory factory,
        ISiteApplicationInstance application,
        IOptions<SqlTimeSeriesRepositoryManagerOptions> options)
    {
        this.factory = factory;

        // The options value is passed in now, but the factory is only called when the matching
        // Lazy is first read.
        this.doubleRepository = this.CreateDoubleRepository(application, options.Value);
        this.spatialFieldRepository = this.CreateBinaryRepository(application, options.Value,
            SpatialFieldBinarySerializer.Instance);
        this.vector2DFieldRepository = this.CreateBinaryRepository(application, options.Value,
            Vector2DBinarySerializer.Instance);
        this.spatialVector2DFieldRepository = this.CreateBinaryRepository(application, options.Value,
            SpatialVector2DFieldBinarySerializer.Instance);
        this.tableFieldRepository = this.CreateBinaryRepository(application, options.Value,
            TableFieldBinarySerializer.Instance);
    }

    /// <summary>
    /// The cast through object is needed because the compiler cannot prove that TValue matches the
    /// repository's value type. It relies on each series class deriving from TimeSeriesBase of that
    /// value type, e.g. SpatialTimeSeries from TimeSeriesBase of SpatialField; a mismatch fails
    /// with InvalidCastException. The is checks also match subclasses, and the first match wins.
    /// </summary>
    public ITimeSeriesRepository<TValue> GetRepository<TValue>(TimeSeriesBase<TValue> timeSeries)
    {
        if (timeSeries is ScalarTimeSeries)
        {
            // A scalar time series is a strongly type time series of double values
            return (ITimeSeriesRepository<TValue>)(object)this.doubleRepository.Value;
        }

        if (timeSeries is SpatialTimeSeries)
        {
            return (ITimeSeriesRepository<TValue>)(object)this.spatialFieldRepository.Value;
        }

        if (timeSeries is SpatialVector2DTimeSeries)
        {
            return (ITimeSeriesRepository<TValue>)(object)this.spatialVector2DFieldRepository.Value;
        }

        if (timeSeries is Vector2DTimeSeries)
        {
            return (ITimeSeriesRepository<TValue>)(object)this.vector2DFieldRepository.Value;
        }

        if (timeSeries is TableTimeSeries)
        {
            return (ITimeSeriesRepository<TValue>)(object)this.tableFieldRepository.Value;
        }

        // The message names the value type TValue, not the series class.
        throw new NotSupportedException("No repository has been associated with a timeseries of type " +
                                        typeof(TValue).Name);
    }

    private Lazy<ITimeSeriesRepository<double>> CreateDoubleRepository(ISiteApplicationInstance application,
        SqlTimeSeriesRepositoryManagerOptions options)
    {
        // ExecutionAndPublication makes concurrent first readers wait for a single factory call,
        // so the repository is not created twice.
        return new Lazy<ITimeSeriesRepository<double>>(() =>
            {
                return this.factory.CreateObservedRepository(application,
                    Microsoft.Extensions.Options.Options.Create(options.Double));
            },
            LazyThreadSafetyMode.ExecutionAndPublication);
    }

    /// <summary>
    /// Shared by the four binary kinds. Each call yields its own Lazy and repository, and the calls
    /// differ only in the serializer passed.
    /// </summary>
    private Lazy<ITimeSeriesRepository<TValue>> CreateBinaryRepository<TValue>(ISiteApplicationInstance application,
        SqlTimeSeriesRepositoryManagerOptions options, IDataSampleValueBinarySerializer<TValue> serializer)
    {
        return new Lazy<ITimeSeriesRepository<TValue>>(() =>
            {
                return this.factory.CreateObservedRepository(application,
                    Microsoft.Extensions.Options.Options.Create(options.Binary),
                    serializer);
            },
            LazyThreadSafetyMode.ExecutionAndPublication);
    }
}
