using FendaVia.Em2s;

namespace FendaVia.Influx.Entities;

using System;

/// <summary>
/// Ranking labels
/// </summary>
public class RankLabel
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RankLabel"/> class. 
    /// </summary>
    /// <param name="rank">
    /// The rank.
    /// </param>
    /// <param name="label">
    /// The label.
    /// </param>
    /// <param name="accumulation">
    /// The accumulation.
    /// </param>
    /// <param name="period">
    /// The period.
    /// </param>
    public RankLabel(int rank, string label, double accumulation, TimeSpan period)
    {
        this.Label = label;
        this.Rank = rank;
        this.Accumulation = accumulation;
        this.Period = period;
    }

    /// <summary>
    /// Creates a RankLabel with rank 0, an empty label, zero accumulation and a zero period. No
    /// value is range-checked here or in the public constructor, so zero or negative ranks and
    /// accumulations are kept as given.
    /// </summary>
    internal RankLabel()
        : this(0, string.Empty, 0, TimeSpan.Zero)
    {
    }

    /// <summary>
    /// Gets or sets the classification name
    /// </summary>
    public string Label { get; set; }

    /// <summary>
    /// Gets or sets the rank for classification (1 corresponding to the higher rain
    /// accumulation)
    /// </summary>
    public int Rank { get; set; }

    /// <summary>
    /// Gets or sets the accumulation (in mm for a units based linear scale, <see cref="Period" />).
    /// </summary>
    public double Accumulation { get; set; }

    /// <summary>
    /// Gets or sets the accumulation period
    /// </summary>
    public TimeSpan Period { get; set; }
}
