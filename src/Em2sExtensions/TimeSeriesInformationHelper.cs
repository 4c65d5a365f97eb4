/*
 * Builds TimeSeriesInformation objects for a time series and fills their Path from a hierarchy
 * service. The overloads that create the object copy the quantity, name, id and description. The
 * two WithPath extensions then set Path on that same object and return it, so creation and path
 * setting can be chained. Before the path is stored, RemoveNode strips a grouping segment from the
 * " > "-separated path.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Data.SqlClient;
using Renci.SshNet;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Data.Sql;
using FendaVia.Em2s.Diagnostics;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Em2sExtensions.Hierarchies;
using FendaVia.Influx.Entities.CatchpitInlet;
using FendaVia.Influx.Events.CatchpitInlet;
using Lordetro.Em2s.Application;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Application.TimeSeries;
using IOFile = System.IO.File;
using EntitiesResources = FendaVia.Influx.Entities.EntitiesResources;

namespace FendaVia.Influx.Em2sExtensions
{
    public static class TimeSeriesInformationHelper
    {
        /// <summary>
        /// When quantity is null, DisplayUnit falls back to DisplayUnitInformation.Empty instead of
        /// being built from the quantity.
        /// </summary>
        public static TimeSeriesInformation CreateTimeSeriesInformation(Quantity quantity, string name, Guid id, string description = "")
        {
            TimeSeriesInformation timeSeriesInformation = new TimeSeriesInformation()
            {
                Description = description,
                Id = id,
                Name = name,
                DisplayUnit = quantity != null ? new DisplayUnitInformation(quantity) : DisplayUnitInformation.Empty
            };

            return timeSeriesInformation;

        }

        public static TimeSeriesInformation CreateTimeSeriesInformation(this Em2s.TimeSeries.ScalarTimeSeries scalarTimeSeries)
        {
            // Validated first because every argument of the call below is read from
            // scalarTimeSeries.
            ValidationHelper.IsNotNull(scalarTimeSeries);

            return CreateTimeSeriesInformation(scalarTimeSeries.Quantity, scalarTimeSeries.Name, scalarTimeSeries.Id, scalarTimeSeries.Description);
        }

        public static TimeSeriesInformation WithPath(this TimeSeriesInformation timeSeriesInformation, Em2s.TimeSeries.ScalarTimeSeries timeSeries, string hierarchyName, IHierarchyService hierarchyService)
        {
            // The path is built for the series' own id within the hierarchy named by the caller,
            // and then the EntitiesResources.SeriesNode segment is dropped from it.
            var path = hierarchyService.ConstructPathFromHierarchy(hierarchyName, timeSeries.Id);

            path = TimeSeriesInformationHelper.RemoveNode(path, EntitiesResources.SeriesNode);

            timeSeriesInformation.Path = path;

            return timeSeriesInformation;
        }

        public static TimeSeriesInformation WithPath(this TimeSeriesInformation timeSeriesInformation, HierarchyNodeView entityNode, string indicatorIdentifier, IHierarchyService hierarchyService)
        {
            // The entity's own workspace path is the fallback result when no indicator below it
            // matches indicatorIdentifier.
            var path = hierarchyService.ConstructPathFromHierarchy(DefaultHierarchyDefinitions.WorkspaceHierarchy, entityNode.Id);

            // Collects the ScalarIndicatorHierarchyNode instances found among the entity node's
            // descendants.
            var indicatorNode = entityNode?.Children.RecursiveSelect(c => c.Children).Select(n => n.Node).OfType<ScalarIndicatorHierarchyNode>();

            // A null sequence counts as no match.
            var existingIndicatorNode = indicatorNode?.Any(c => c.Identifier == indicatorIdentifier) ?? false;

            if (existingIndicatorNode)
            {
                // If several indicators share the identifier, the first one found is used.
                ScalarIndicatorHierarchyNode node = indicatorNode.FirstOrDefault(c => c.Identifier == indicatorIdentifier);

                path = hierarchyService.ConstructPathFromHierarchy(DefaultHierarchyDefinitions.WorkspaceHierarchy, node.Id);

                // Only the indicator path has EntitiesResources.IndicatorsNode removed; the
                // fallback entity path is kept unchanged.
                path = TimeSeriesInformationHelper.RemoveNode(path, EntitiesResources.IndicatorsNode);
            }

            timeSeriesInformation.Path = path;

            return timeSeriesInformation;
        }

        /// <summary>
        /// Splits on " &gt; ", drops every segment exactly equal to node, and rejoins the rest. For
        /// example, "Site &gt; Series &gt; Flow" with node "Series" becomes "Site &gt; Flow". A
        /// path without that segment is returned as it was given.
        /// </summary>
        private static string RemoveNode(string path, string node)
        {
            var separator = " > ";

            var splittedPath = path.Split(separator);

            if (splittedPath.Any(p => p == node))
            {
                var newPath = splittedPath.Where(p => p != node).ToArray();

                path = string.Join(separator, newPath);
            }

            return path;
        }
    }
}
