// Stand-in for namespaces of the Em2s platform that the module's files import but call nothing of
// (spatial, geometries, common, business, client, core SQL / measures / entities / commands, publication
// DTOs, service model configuration...): each holds one marker so that the namespace exists.
namespace FendaVia.Em2s.Spatial
{
    public static class SpatialNamespace { public const string Name = "FendaVia.Em2s.Spatial"; }
}

namespace FendaVia.Em2s.Geometries
{
    public static class GeometriesNamespace { public const string Name = "FendaVia.Em2s.Geometries"; }
}

namespace FendaVia.Em2s.Common
{
    public static class CommonNamespace { public const string Name = "FendaVia.Em2s.Common"; }
}

namespace FendaVia.Em2s.Business
{
    public static class BusinessNamespace { public const string Name = "FendaVia.Em2s.Business"; }
}

namespace FendaVia.Em2s
{
    /// <summary>The platform's auxiliary entity store helpers: the module imports their static members
    /// (<c>using static</c>) but calls none of them.</summary>
    public static class AuxiliaryEntityStore
    {
    }
}

namespace FendaVia.Em2s.Application
{
    public static class ApplicationNamespace { public const string Name = "FendaVia.Em2s.Application"; }
}

namespace FendaVia.Em2s.Client
{
    public static class ClientNamespace { public const string Name = "FendaVia.Em2s.Client"; }
}

namespace FendaVia.Em2s.Server
{
    public static class ServerNamespace { public const string Name = "FendaVia.Em2s.Server"; }
}

namespace FendaVia.Em2s.Core.Sql
{
    public static class CoreSqlNamespace { public const string Name = "FendaVia.Em2s.Core.Sql"; }
}

namespace FendaVia.Em2s.Core.Measures
{
    public static class CoreMeasuresNamespace { public const string Name = "FendaVia.Em2s.Core.Measures"; }
}

namespace FendaVia.Em2s.Core.Entities
{
    public static class CoreEntitiesNamespace { public const string Name = "FendaVia.Em2s.Core.Entities"; }
}

namespace FendaVia.Em2s.Core.Commands
{
    public static class CoreCommandsNamespace { public const string Name = "FendaVia.Em2s.Core.Commands"; }
}

namespace FendaVia.Em2s.Core.Connectors
{
    public static class CoreConnectorsNamespace { public const string Name = "FendaVia.Em2s.Core.Connectors"; }
}

namespace FendaVia.Em2s.Publication.Connectors.Webapi
{
    public static class PublicationWebApiConnectorsNamespace { public const string Name = "FendaVia.Em2s.Publication.Connectors.Webapi"; }
}

namespace FendaVia.Em2s.ServiceModel.Configuration
{
    public static class ServiceModelConfigurationNamespace { public const string Name = "FendaVia.Em2s.ServiceModel.Configuration"; }
}

namespace FendaVia.Em2s.ServiceModel.Publication.Dtos
{
    public static class PublicationDtosNamespace { public const string Name = "FendaVia.Em2s.ServiceModel.Publication.Dtos"; }
}

namespace FendaVia.Em2s.TimeSeries.Publication
{
    public static class TimeSeriesPublicationNamespace { public const string Name = "FendaVia.Em2s.TimeSeries.Publication"; }
}

namespace FendaVia.Em2s.Tasking
{
    public static class TaskingNamespace { public const string Name = "FendaVia.Em2s.Tasking"; }
}

namespace Lordetro.Em2s.Application.ServiceModel.Dtos.Forecast
{
    public static class ForecastDtosNamespace { public const string Name = "Lordetro.Em2s.Application.ServiceModel.Dtos.Forecast"; }
}


namespace Lordetro.Em2s.Application.Web.API.Abstractions.Unit.Extensions
{
    public static class UnitExtensionsNamespace { public const string Name = "Lordetro.Em2s.Application.Web.API.Abstractions.Unit.Extensions"; }
}

namespace FendaVia.Em2s.Application.BuildingBlocks.Entities
{
    public static class BuildingBlocksEntitiesNamespace { public const string Name = "FendaVia.Em2s.Application.BuildingBlocks.Entities"; }
}

namespace FendaVia.Em2s.CommonInterfaces.Entities.Hydraulic
{
    public static class HydraulicEntitiesNamespace { public const string Name = "FendaVia.Em2s.CommonInterfaces.Entities.Hydraulic"; }
}

namespace FendaVia.Em2s.IO
{
    public static class IONamespace { public const string Name = "FendaVia.Em2s.IO"; }
}

namespace FendaVia.Em2s.Infrastructure
{
    public static class InfrastructureNamespace { public const string Name = "FendaVia.Em2s.Infrastructure"; }
}

namespace FendaVia.Em2s.Management
{
    public static class ManagementNamespace { public const string Name = "FendaVia.Em2s.Management"; }
}

namespace FendaVia.Em2s.Management.Services.Dto
{
    public static class ManagementDtoNamespace { public const string Name = "FendaVia.Em2s.Management.Services.Dto"; }
}

namespace FendaVia.Em2s.Performance
{
    public static class PerformanceNamespace { public const string Name = "FendaVia.Em2s.Performance"; }
}

namespace FendaVia.Em2s.ComponentModel
{
    public static class ComponentModelNamespace { public const string Name = "FendaVia.Em2s.ComponentModel"; }
}

namespace FendaVia.Em2s.Serialization
{
    public static class SerializationNamespace { public const string Name = "FendaVia.Em2s.Serialization"; }
}
