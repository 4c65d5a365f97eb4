namespace FendaVia.Influx.Spatial;

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
internal class SpatialResources
{

    private static global::System.Resources.ResourceManager resourceMan;

    private static global::System.Globalization.CultureInfo resourceCulture;

    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal SpatialResources()
    {
    }

    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager ResourceManager
    {
        get
        {
            if ((resourceMan == null))
            {
                global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FendaVia.Influx.Spatial.SpatialResources", typeof(SpatialResources).Assembly);
                resourceMan = temp;
            }
            return resourceMan;
        }
    }

    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Globalization.CultureInfo Culture
    {
        get
        {
            return resourceCulture;
        }
        set
        {
            resourceCulture = value;
        }
    }

    internal static string AngleDegrees
    {
        get
        {
            return ResourceManager.GetString("AngleDegrees", resourceCulture);
        }
    }

    internal static string Code
    {
        get
        {
            return ResourceManager.GetString("Code", resourceCulture);
        }
    }

    internal static string CoordinatesNotSupported
    {
        get
        {
            return ResourceManager.GetString("CoordinatesNotSupported", resourceCulture);
        }
    }

    internal static string EmptyElementSection
    {
        get
        {
            return ResourceManager.GetString("EmptyElementSection", resourceCulture);
        }
    }

    internal static string EmptyFormatSection
    {
        get
        {
            return ResourceManager.GetString("EmptyFormatSection", resourceCulture);
        }
    }

    internal static string EmptyNodeSection
    {
        get
        {
            return ResourceManager.GetString("EmptyNodeSection", resourceCulture);
        }
    }

    internal static string FileNotFound
    {
        get
        {
            return ResourceManager.GetString("FileNotFound", resourceCulture);
        }
    }

    internal static string HorizontalFirstPoint
    {
        get
        {
            return ResourceManager.GetString("HorizontalFirstPoint", resourceCulture);
        }
    }

    internal static string HorizontalIncrement
    {
        get
        {
            return ResourceManager.GetString("HorizontalIncrement", resourceCulture);
        }
    }

    internal static string HorizontalIncrements
    {
        get
        {
            return ResourceManager.GetString("HorizontalIncrements", resourceCulture);
        }
    }

    internal static string InvalidFormatInRow
    {
        get
        {
            return ResourceManager.GetString("InvalidFormatInRow", resourceCulture);
        }
    }

    internal static string InvalidMeshDataSize
    {
        get
        {
            return ResourceManager.GetString("InvalidMeshDataSize", resourceCulture);
        }
    }

    internal static string InvalidMeshFormat
    {
        get
        {
            return ResourceManager.GetString("InvalidMeshFormat", resourceCulture);
        }
    }

    internal static string InvalidMeshVersion
    {
        get
        {
            return ResourceManager.GetString("InvalidMeshVersion", resourceCulture);
        }
    }

    internal static string InvalidProj4String
    {
        get
        {
            return ResourceManager.GetString("InvalidProj4String", resourceCulture);
        }
    }

    internal static string MissingElementSection
    {
        get
        {
            return ResourceManager.GetString("MissingElementSection", resourceCulture);
        }
    }

    internal static string MissingFormatSection
    {
        get
        {
            return ResourceManager.GetString("MissingFormatSection", resourceCulture);
        }
    }

    internal static string MissingMeshNode
    {
        get
        {
            return ResourceManager.GetString("MissingMeshNode", resourceCulture);
        }
    }

    internal static string MissingNodeSection
    {
        get
        {
            return ResourceManager.GetString("MissingNodeSection", resourceCulture);
        }
    }

    internal static string NotSupportedGrid
    {
        get
        {
            return ResourceManager.GetString("NotSupportedGrid", resourceCulture);
        }
    }

    internal static string OnlyPolygonSupported
    {
        get
        {
            return ResourceManager.GetString("OnlyPolygonSupported", resourceCulture);
        }
    }

    internal static string Proj4
    {
        get
        {
            return ResourceManager.GetString("Proj4", resourceCulture);
        }
    }

    internal static string Projection
    {
        get
        {
            return ResourceManager.GetString("Projection", resourceCulture);
        }
    }

    internal static string ProjectionSystem
    {
        get
        {
            return ResourceManager.GetString("ProjectionSystem", resourceCulture);
        }
    }

    internal static string RectangularIrregularySpacedSpatialGrid
    {
        get
        {
            return ResourceManager.GetString("RectangularIrregularySpacedSpatialGrid", resourceCulture);
        }
    }

    internal static string RectangularRegularySpacedSpatialGrid
    {
        get
        {
            return ResourceManager.GetString("RectangularRegularySpacedSpatialGrid", resourceCulture);
        }
    }

    internal static string SpatialWmsRasterLayerServiceBackgroundTaskFailure
    {
        get
        {
            return ResourceManager.GetString("SpatialWmsRasterLayerServiceBackgroundTaskFailure", resourceCulture);
        }
    }

    internal static string UnexpectedElementSectionLines
    {
        get
        {
            return ResourceManager.GetString("UnexpectedElementSectionLines", resourceCulture);
        }
    }

    internal static string UnexpectedFormatArguments
    {
        get
        {
            return ResourceManager.GetString("UnexpectedFormatArguments", resourceCulture);
        }
    }

    internal static string UnexpectedNodeArguments
    {
        get
        {
            return ResourceManager.GetString("UnexpectedNodeArguments", resourceCulture);
        }
    }

    internal static string UnexpectedNodeSectionLines
    {
        get
        {
            return ResourceManager.GetString("UnexpectedNodeSectionLines", resourceCulture);
        }
    }

    internal static string UnknwonWKID
    {
        get
        {
            return ResourceManager.GetString("UnknwonWKID", resourceCulture);
        }
    }

    internal static string UnstructureSpatialGrid
    {
        get
        {
            return ResourceManager.GetString("UnstructureSpatialGrid", resourceCulture);
        }
    }

    internal static string VerticalFirstPoint
    {
        get
        {
            return ResourceManager.GetString("VerticalFirstPoint", resourceCulture);
        }
    }

    internal static string VerticalIncrement
    {
        get
        {
            return ResourceManager.GetString("VerticalIncrement", resourceCulture);
        }
    }

    internal static string VerticalIncrements
    {
        get
        {
            return ResourceManager.GetString("VerticalIncrements", resourceCulture);
        }
    }
}
