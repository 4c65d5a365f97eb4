namespace FendaVia.Influx.Spatial;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System;
using System.Linq;
using System.Runtime.Serialization;

/// <summary>
/// Grille spatiale constituée d'un ensemble de rectangles à côtés parallèles, aux bords des mailles adjacents.
/// </summary>
[DataContract(Name = "SpatialGridInflux", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
public abstract class SpatialGridInflux : SpatialGrid
{
    /// <summary>
    /// Cellules de la grille.
    /// </summary>
    private SpatialCell[] cells;

    /// <summary>
    /// Emprise de la grille.
    /// </summary>
    private GeoBound bounds;

    /// <summary>
    /// Objet de synchronisation de la construction de la grille.
    /// </summary>
    private readonly object sync = new object();



    /// <summary>
    /// Initializes a new instance of the <see cref="SpatialGridInflux"/> class.
    /// </summary>
    protected SpatialGridInflux()
    {
        // Created empty so Projection can be read or set on a new instance.
        ProjectionReference = new EntityReference<ProjectionSystem>();
    }





    /// <summary>
    /// Obtient l'angle de la grille en degrés.
    /// </summary>
    /// <returns>Angle de la grille, en degrés, mesuré au sens trigonométrique direct avec l'origine de l'axe des X au centre du polygone.</returns>
    public abstract double GridAngleInDegrees { get; }

    /// <summary>
    /// Méthode non supportée.
    /// </summary>
    /// <param name="row">Ligne de la cellule.</param>
    /// <param name="column">Colonne de la cellule.</param>
    /// <returns>Ne retourne jamais.</returns>
    [Obsolete("Not supported", true)]
    public override SpatialGridCell GetCell(int row, int column)
    {
        // The compile-time error only blocks calls typed against this class; calls through
        // SpatialGrid still reach this throw.
        throw new NotSupportedException("SWIP method not supported, waiting for em2s improvements");
    }


    public ProjectionSystem Projection
    {
        get
        {
            return ProjectionReference.Instance;
        }

        set
        {
            ProjectionReference.Instance = value;
        }
    }

    protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
    {
        base.OnValidate(context);

        try
        {
            // Clearing first forces a rebuild from the current configuration, and any failure is
            // reported as a validation error instead of propagating.
            ClearGrid();
            BuildGrid();
        }
        catch (Exception ex)
        {
            context.AddValidationExceptionError(this, ex);
        }
    }

    /// <summary>
    /// Obtient les cellules de la grille, en construisant la grille si nécessaire.
    /// </summary>
    public SpatialCell[] Cells { get { BuildGrid(); return cells; } }

    /// <summary>
    /// Obtient l'emprise de la grille, en construisant la grille si nécessaire.
    /// </summary>
    public GeoBound Bounds { get { BuildGrid(); return bounds; } }

    /// <summary>
    /// Méthode non supportée.
    /// </summary>
    /// <param name="latitude">Latitude de la position.</param>
    /// <param name="longitude">Longitude de la position.</param>
    /// <returns>Ne retourne jamais.</returns>
    [Obsolete("Not supported", true)]
    public override SpatialDataIndex GetIndex(double latitude, double longitude)
    {
        throw new NotSupportedException("SWIP method not supported, waiting for em2s improvements");
    }

    /// <summary>
    /// Projection associée à la grille.
    /// </summary>
    [DataMember(Name = "Projection")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SpatialResources), nameof(SpatialResources.Projection))]
    private EntityReference<ProjectionSystem> ProjectionReference { get; set; }

    /// <summary>
    /// Vérifie qu'un EM2S.SpatialGrid est un grille Influx et retourne l'instace en cas de succès.
    /// </summary>
    /// <param name="grid">
    /// Grille de référence.
    /// </param>
    /// <returns>
    /// Instance de <see cref="SpatialGridInflux"/>.
    /// </returns>
    /// <exception cref="System.ArgumentNullException"> 
    /// <paramref name="grid"/> est <see langword="null"/>.
    /// </exception>
    /// <exception cref="System.NotSupportedException">
    /// Le type de <paramref name="grid"/> n'est pas <see cref="SpatialGridInflux"/>.
    /// </exception>
    public static SpatialGridInflux CastToInfluxGrid(SpatialGrid grid)
    {
        // Checked before the cast because the error message reads grid.GetType().
        ValidationHelper.IsNotNull(grid);
        return grid as SpatialGridInflux
            ?? throw new NotSupportedException(StringHelper.FormatCurrentCulture(SpatialResources.NotSupportedGrid, grid.GetType().Name));
    }

    /// <summary>
    /// Réinitialise la grille spatiale.
    /// </summary>
    protected void ClearGrid()
    {
        cells = null;
        bounds = null;
    }

    /// <summary>
    /// Construit les cellules et l'emprise de la grille si elles ne sont pas encore disponibles.
    /// </summary>
    private void BuildGrid()
    {
        // The lock keeps concurrent readers of Cells and Bounds from building the grid twice.
        lock (sync)
        {
            // Either field being null triggers a full rebuild, since ClearGrid resets both
            // together.
            if (cells == null || bounds == null)
            {
                // Cells are assigned first because UpdateBounds reads them; ConstructCells must
                // not return null, or cells.Length throws.
                cells = ConstructCells();
                UpdateBounds();
            }
        }
    }

    /// <summary>
    /// Construit les cellules de la grille.
    /// </summary>
    /// <returns>Cellules de la grille.</returns>
    protected abstract SpatialCell[] ConstructCells();

    /// <summary>
    /// Calcule l'emprise de la grille à partir des sommets des cellules.
    /// </summary>
    private void UpdateBounds()
    {
        if (cells.Length > 0)
        {
            // North starts at the lowest latitude and south at the highest, so the first vertex
            // replaces both; a single vertex at latitude 45 gives north = south = 45.
            double north = -90;
            double south = 90;
            double east = 180;
            double west = -180;

            // Vertices shared by adjacent cells are visited more than once, which does not change
            // a min or max.
            foreach (Location vertice in cells.SelectMany(c => c.Vertices))
            {
                north = Math.Max(north, vertice.Latitude);
                south = Math.Min(south, vertice.Latitude);
                west = Math.Max(west, vertice.Longitude);
                east = Math.Min(east, vertice.Longitude);
            }

            bounds = new(north, south, west, east);
        }
        else
        {
            // With no cells there are no vertices, so a fixed extent is stored instead; leaving
            // bounds null would make every access to Cells or Bounds rebuild the grid.
            bounds = new(90, -90, 180, -180);
        }
    }
}
