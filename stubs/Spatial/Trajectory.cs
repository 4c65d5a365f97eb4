// Stand-in for the Em2s platform's spatial trajectory (FendaVia.Em2s.TimeSeries.Spatial): positions over
// time (e.g. of a rain cell), imported by the module's vector data sources.
namespace FendaVia.Em2s.TimeSeries.Spatial
{
    /// <summary>A position at a time.</summary>
    public readonly record struct TrajectoryPoint(DateTime Time, double Latitude, double Longitude);

    /// <summary>Positions ordered by time.</summary>
    public sealed class Trajectory
    {
        public Trajectory(IEnumerable<TrajectoryPoint> points)
        {
            Points = (points ?? Enumerable.Empty<TrajectoryPoint>()).OrderBy(p => p.Time).ToList();
        }

        public IReadOnlyList<TrajectoryPoint> Points { get; }

        /// <summary>The position at a time, linearly interpolated between the surrounding points (null outside the trajectory).</summary>
        public TrajectoryPoint? GetPosition(DateTime time)
        {
            for (int i = 0; i < Points.Count; i++)
            {
                if (Points[i].Time == time)
                {
                    return Points[i];
                }
                if (Points[i].Time > time)
                {
                    if (i == 0)
                    {
                        return null;
                    }
                    var before = Points[i - 1];
                    var after = Points[i];
                    double ratio = (time - before.Time).TotalSeconds / (after.Time - before.Time).TotalSeconds;
                    return new TrajectoryPoint(time,
                        before.Latitude + (after.Latitude - before.Latitude) * ratio,
                        before.Longitude + (after.Longitude - before.Longitude) * ratio);
                }
            }
            return null;
        }
    }
}
