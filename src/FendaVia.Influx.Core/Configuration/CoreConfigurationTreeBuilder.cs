/*
 * Fills a configuration tree service with this module's section folders and entity-container
 * nodes, and with the rules for which entity types sit under which. Configure is the only public
 * entry point. It checks its argument, registers the hierarchy rules, and then calls one private
 * helper per section in a fixed order. Each helper builds nodes with the fluent Create, With… and
 * Build chain and passes them to AddNode. A node goes either under the Id of a node the service
 * already supplies (models, reports and publication, system, spatial) or in with a nodeOrder value
 * and no parent. The class has no fields, so the only state the helpers share is the service
 * passed to each one.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Entities.CatchpitInlet;
using FendaVia.Influx.Hierarchies;
using Lordetro.Em2s.Configuration.Services;
using Lordetro.Em2s.Configuration.Services.ConfigurationTree;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;

namespace FendaVia.Influx.Configuration
{
    /// <summary>
    /// Kept out of coverage measurement. The only branches in the class are the null check in
    /// Configure and the lookup-or-create step in GetGisNode.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CoreConfigurationTreeBuilder : IConfigurationTreeServiceBuilder
    {
        /// <summary>
        /// Fills the tree in a fixed order: hierarchy rules first, then the hierarchy folder,
        /// system, spatial, connectors, models, reports and publication, GIS and scheduler
        /// sections. No helper uses a value returned by another, apart from ConfigureGisSection's
        /// use of GetGisNode. Each one fetches any parent node it needs from the service itself.
        /// </summary>
        public void Configure(IConfigurationTreeService treeService)
        {
            // A null service is rejected with ArgumentNullException naming the parameter, before
            // any helper runs.
            if (treeService == null) throw new ArgumentNullException(nameof(treeService));
            // Registers the parent-to-child type rules before any node is added; this call creates
            // no nodes.
            ConfigureHierarchy(treeService);
            // Adds the CustomHierarchy container with nodeOrder 3 and no parent.
            CreateHierarchyNodeSection(treeService);
            // Clears the service's system node and rebuilds its children.
            CreateSystemNodeSection(treeService);
            // Attaches the projection and grid containers under the service's spatial
            // configuration node.
            ConfigureSpatialSection(treeService);
            // Adds the Connector container with nodeOrder 3 and no parent.
            ConfigureDataConnectorSection(treeService);
            // Attaches seven model containers under the service's models node.
            ConfigureModelSection(treeService);
            // Attaches report, publication and alert containers under the service's reports and
            // publication node.
            ConfigureReportAndPublicationSection(treeService);
            // The GIS folder is obtained from GetGisNode, which adds it with nodeOrder 8 when its
            // lookup returns null, and the layer containers then go under it.
            ConfigureGisSection(treeService);
            // Added last, with nodeOrder 9 and no parent.
            ConfigureSchedulerSection(treeService);
        }

        /// <summary>
        /// Adds one container for SequentialScheduler entities, shown in the advanced section with
        /// the "clock" icon class.
        /// </summary>
        private static void ConfigureSchedulerSection(IConfigurationTreeService treeService)
        {
            // The display name is given to LocalizableString.FromResource as a lambda over the
            // resource property. WithName receives that property's string value, read at the
            // moment this line runs. The same pairing is used for every node in this class.
            var schedulerNode = EntityContainerNode.Create<SequentialScheduler>()
                                                   .WithShowInAdvancedSection(true)
                                                   .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.LabelSchedulers))
                                                   .WithName(FendaVia.Influx.Entities.EntitiesResources.LabelSchedulers)
                                                   .WithIconCssClass("clock")
                                                   .Build();
            // No parent id is given, only nodeOrder: 9, so this node is not placed under any node
            // fetched from the service.
            treeService.AddNode(schedulerNode, nodeOrder: 9);
        }

        /// <summary>
        /// Places seven entity containers directly under the models node the service returns. Every
        /// AddNode call here passes modelsNode.Id as the parent.
        /// </summary>
        private static void ConfigureModelSection(IConfigurationTreeService treeService)
        {
            // If the service returned null here, the first modelsNode.Id access would throw
            // NullReferenceException. By then one container would already have been built but none
            // added.
            var modelsNode = treeService.GetModelsNode();
            // Modelling catchment collections are the only container in this method built with
            // hierarchical mode set to true. The other six pass false.
            var rainModelsNode = EntityContainerNode.Create<FendaVia.Influx.Entities.ModellingCatchmentCollection>()
                                                    .WithHierarchicalMode(true)
                                                    .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.LabelModellingArea))
                                                    .WithName(FendaVia.Influx.Entities.EntitiesResources.LabelModellingArea)
                                                    .Build();
            treeService.AddNode(rainModelsNode, modelsNode.Id);

            // Four rainfall-related types share one container: InfluxRainfallModel from Create,
            // plus RainFallAggregationModel, RainClassification and OldRainfallModel added through
            // WithEntityType.
            var rainfallAggregationModelsNode = EntityContainerNode.Create<FendaVia.Influx.Entities.InfluxRainfallModel>()
                .WithEntityType(typeof(FendaVia.Influx.Entities.RainFallAggregationModel))
                .WithEntityType(typeof(FendaVia.Influx.Entities.RainClassification))
                .WithEntityType(typeof(FendaVia.Influx.Entities.OldRainfallModel))
                .WithHierarchicalMode(false)
                .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.LabelRainfall))
                .WithName(FendaVia.Influx.Entities.EntitiesResources.LabelRainfall)
                .Build();
            treeService.AddNode(rainfallAggregationModelsNode, modelsNode.Id);

            // ForecastAggregationModel (from Create) and ForecastConditionModel (from
            // WithEntityType) share this container. Its display name and name both use the
            // ForecastConditionModel resource.
            var forecastConditionModelsNode = EntityContainerNode.Create<FendaVia.Influx.Entities.ForecastAggregationModel>()
               .WithEntityType(typeof(FendaVia.Influx.Entities.ForecastConditionModel))
               .WithHierarchicalMode(false)
               .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.ForecastConditionModel))
               .WithName(FendaVia.Influx.Entities.EntitiesResources.ForecastConditionModel)
               .Build();
            treeService.AddNode(forecastConditionModelsNode, modelsNode.Id);


            // Hydrology models get their own non-hierarchical container.
            var hydrologyModelsNode = EntityContainerNode.Create<FendaVia.Influx.Entities.HydrologyModel>()
                .WithHierarchicalMode(false)
                .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.LabelHydrologyModel))
                .WithName(FendaVia.Influx.Entities.EntitiesResources.LabelHydrologyModel)
                .Build();
            treeService.AddNode(hydrologyModelsNode, modelsNode.Id);

            // External models get their own non-hierarchical container under models.
            var externalModelsNode = EntityContainerNode.Create<FendaVia.Influx.Entities.ExternalModel>()
                .WithHierarchicalMode(false)
                .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.LabelExternalModel))
                .WithName(FendaVia.Influx.Entities.EntitiesResources.LabelExternalModel)
                .Build();
            treeService.AddNode(externalModelsNode, modelsNode.Id);

            // Performance-indicator schedulers go under the models node. The root
            // SequentialScheduler container built in ConfigureSchedulerSection is a separate node.
            var pisNode = EntityContainerNode.Create<FendaVia.Influx.Entities.PerformanceIndicator.PerformanceIndicatorScheduler>()
                                             .WithHierarchicalMode(false)
                                             .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.LabelPerformanceIndicatorScheduler))
                                             .WithName(FendaVia.Influx.Entities.EntitiesResources.LabelPerformanceIndicatorScheduler)
                                             .Build();
            treeService.AddNode(pisNode, modelsNode.Id);

            // Gate data coherence models get a separate non-hierarchical container under models,
            // labelled from the GateDataCoherenceModel resource.
            var gateDiagnosticNode = EntityContainerNode.Create<FendaVia.Influx.Entities.Models.GateDataCoherenceModel>()
                                                        .WithEntityType(typeof(FendaVia.Influx.Entities.Models.GateDataCoherenceModel))
                                                        .WithHierarchicalMode(false)
                                                        .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.GateDataCoherenceModel))
                                                        .WithName(FendaVia.Influx.Entities.EntitiesResources.GateDataCoherenceModel)
                                                        .Build();
            // The last of the seven AddNode calls that use modelsNode.Id as parent.
            treeService.AddNode(gateDiagnosticNode, modelsNode.Id);
            
        }

        /// <summary>
        /// Adds a container for CustomHierarchy entities, shown in the advanced section with the
        /// "sitemap" icon class.
        /// </summary>
        private static void CreateHierarchyNodeSection(IConfigurationTreeService treeService)
        {
            var hierarchyNode = EntityContainerNode.Create<CustomHierarchy>()
                                                   .WithShowInAdvancedSection(true)
                                                   .WithIconCssClass("sitemap")
                                                   .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.HierarchyNode))
                                                   .WithName(FendaVia.Influx.Entities.EntitiesResources.HierarchyNode)
                                                   .Build();
            // Like the scheduler and connector nodes, this gets an order value rather than a
            // parent id.
            treeService.AddNode(hierarchyNode, nodeOrder: 3);
        }

        /// <summary>
        /// Adds a container for Connector entities, shown in the advanced section with the "link"
        /// icon class.
        /// </summary>
        private static void ConfigureDataConnectorSection(IConfigurationTreeService treeService)
        {
            var node = EntityContainerNode.Create<Connector>()
                                          .WithShowInAdvancedSection(true)
                                          .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.LabelConnectors))
                                          .WithName(FendaVia.Influx.Entities.EntitiesResources.LabelConnectors)
                                          .WithIconCssClass("link")
                                          .Build();
            // The literal 03 is the integer 3.
            treeService.AddNode(node, nodeOrder: 03);
        }

        /// <summary>
        /// Adds three containers under the reports and publication node the service supplies:
        /// reports, publications, and one for both alert types.
        /// </summary>
        private static void ConfigureReportAndPublicationSection(IConfigurationTreeService treeService)
        {
            // Each of the three containers below uses this node's Id as parent. A null return
            // would throw on the first Id access.
            var reportAndPublicationNode = treeService.GetReportsAndPublicationNode();
            
            // Registered by the base type ReportBase, the type argument passed to Create.
            var reportNode = EntityContainerNode.Create<ReportBase>()
                                                .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.LabelReport))
                                                .WithName(FendaVia.Influx.Entities.EntitiesResources.LabelReport)
                                                .Build();
            treeService.AddNode(reportNode, reportAndPublicationNode.Id);

            // Registered by the base type PublicationBase, the type argument passed to Create.
            var publicationNode = EntityContainerNode.Create<PublicationBase>()
                                                     .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.LabelPublication))
                                                     .WithName(FendaVia.Influx.Entities.EntitiesResources.LabelPublication)
                                                     .Build();
            treeService.AddNode(publicationNode, reportAndPublicationNode.Id);

            // SMS alerts (from Create) and mail alerts (from WithEntityType) share the single
            // container named from the Alerts resource.
            var alertNode = EntityContainerNode.Create<SmsAlert>()
                                               .WithEntityType(typeof(MailAlert))
                                               .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.Alerts))
                                               .WithName(FendaVia.Influx.Entities.EntitiesResources.Alerts)
                                               .Build();
            treeService.AddNode(alertNode, reportAndPublicationNode.Id);
        }

        /// <summary>
        /// Rebuilds the system node's contents. First come the direct children: dimensions, an
        /// event-type folder, time zones, two settings containers, a colour-scale folder and a
        /// public API key container. Two containers then go under each of the two folders.
        /// </summary>
        private static void CreateSystemNodeSection(IConfigurationTreeService treeService)
        {
            var system = treeService.GetSystemNode();
            // The Id is read once and reused as the parent for every direct child added below.
            var systemId = system.Id;

            // Sets the system node's children to an empty sequence before anything is added. The
            // nodes added in the rest of this method then make up its contents.
            system.SetChildren(Enumerable.Empty<NodeContainerNode>());

            // Dimension container with the "ruler" icon class. ConfigureHierarchy separately
            // registers Unit as a child type of FendaVia.Em2s.Dimension.
            var dimensionNode = EntityContainerNode.Create<Dimension>()
                                                   .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.LabelDimensions))
                                                   .WithName(FendaVia.Influx.Entities.EntitiesResources.LabelDimensions)
                                                   .WithIconCssClass("ruler")
                                                   .Build();
            treeService.AddNode(dimensionNode, parentNodeId: systemId);

            // NodeContainerNode.Create takes no entity type. This node only groups the standard
            // and custom event-type containers that name its Id as parent.
            var eventTypesFolderNode = NodeContainerNode.Create()
                                                        .WithShowInAdvancedSection(true)
                                                        .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.LabelEventType))
                                                        .WithName(FendaVia.Influx.Entities.EntitiesResources.LabelEventType)
                                                        .Build();

            // Added under the system node before the two containers that use
            // eventTypesFolderNode.Id as their parent.
            treeService.AddNode(eventTypesFolderNode, parentNodeId: systemId);

            // Standard event types turn off both entity creation and deletion, so this container
            // permits neither.
            var standardEventTypesNode = EntityContainerNode.Create<StandardEventType>()
                                                            .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.LabelStandardEventType))
                                                            .WithName(FendaVia.Influx.Entities.EntitiesResources.LabelStandardEventType)
                                                            .AllowEntityCreation(false)
                                                            .AllowEntityDeletion(false)
                                                            .Build();
            treeService.AddNode(standardEventTypesNode, parentNodeId: eventTypesFolderNode.Id);

            // Custom event types make no AllowEntityCreation or AllowEntityDeletion calls, so
            // whatever defaults the builder has apply here.
            var customEventTypesNode = EntityContainerNode.Create<NonStandardEventType>()
                                                          .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.LabelCustomEventType))
                                                          .WithName(FendaVia.Influx.Entities.EntitiesResources.LabelEventType)
                                                          .Build();
            treeService.AddNode(customEventTypesNode, parentNodeId: eventTypesFolderNode.Id);

            // Time zone container with the "globe" icon class, directly under the system node.
            var timezones = EntityContainerNode.Create<SystemTimeZone>()
                                               .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.LabelTimeZones))
                                               .WithName(FendaVia.Influx.Entities.EntitiesResources.LabelTimeZones)
                                               .WithIconCssClass("globe")
                                               .Build();
            treeService.AddNode(timezones, parentNodeId: systemId);

            // Turns off creation and deletion and uses the "cogs" icon class. The next container
            // makes the same two Allow calls with a different icon.
            var influxGlobalSettings = EntityContainerNode.Create<InfluxGlobalSettings>()
                                                          .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.LabelInfluxSettingsEntity))
                                                          .WithName(FendaVia.Influx.Entities.EntitiesResources.LabelInfluxSettingsEntity)
                                                          .AllowEntityCreation(false)
                                                          .AllowEntityDeletion(false)
                                                          .WithIconCssClass("cogs")
                                                          .Build();

            treeService.AddNode(influxGlobalSettings, parentNodeId: systemId);

            // Turns off creation and deletion like the container above, with the "sliders-h" icon
            // class.
            var influxSettings = EntityContainerNode.Create<InfluxSettingsEntity>()
                                                    .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.LabelInfluxGlobalSettings))
                                                    .WithName(FendaVia.Influx.Entities.EntitiesResources.LabelInfluxGlobalSettings)
                                                    .AllowEntityCreation(false)
                                                    .AllowEntityDeletion(false)
                                                    .WithIconCssClass("sliders-h")
                                                    .Build();

            treeService.AddNode(influxSettings, parentNodeId: systemId);

            // Second grouping folder under the system node, shown in the advanced section with the
            // "palette" icon class. The gradual and thresholded colour-scale containers are
            // parented to it.
            var colorsFolderNode = NodeContainerNode.Create()
                                                    .WithShowInAdvancedSection(true)
                                                    .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.LabelColorScales))
                                                    .WithName(FendaVia.Influx.Entities.EntitiesResources.LabelColorScales)
                                                    .WithIconCssClass("palette")
                                                    .Build();

            treeService.AddNode(colorsFolderNode, parentNodeId: systemId);

            // ColorScale entities, listed under the colour-scale folder.
            var gradualColorScaleNode = EntityContainerNode.Create<ColorScale>()
                                                           .WithDisplayName(LocalizableString.FromResource(() =>FendaVia.Influx.Entities.EntitiesResources.GradualColorScale))
                                                           .WithName(FendaVia.Influx.Entities.EntitiesResources.GradualColorScale)
                                                           .Build();
            // Uses colorsFolderNode.Id, which is why the folder is added first.
            treeService.AddNode(gradualColorScaleNode, parentNodeId: colorsFolderNode.Id);

            // ThresholdColorScale entities, the second container in the colour-scale folder.
            var thresholdedColorScaleNode = EntityContainerNode.Create<ThresholdColorScale>()
                                                               .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.ThresholdColorScale))
                                                               .WithName(FendaVia.Influx.Entities.EntitiesResources.ThresholdColorScale)
                                                               .Build();
            treeService.AddNode(thresholdedColorScaleNode, parentNodeId: colorsFolderNode.Id);
            
            // PublicApiKey container placed directly under the system node. Its display name comes
            // from ConfigurationResources, while every other node in this class takes it from
            // EntitiesResources.
            var apiKeyNode = EntityContainerNode.Create<PublicApiKey>()
                                                .WithDisplayName(LocalizableString.FromResource(() => ConfigurationResources.PublicWebServiceApiKeys))
                                                .WithName(FendaVia.Influx.Entities.EntitiesResources.LabelMapLayers)
                                                .WithIconCssClass("cogs")
                                                .Build();
            // The parent id is passed positionally here, where the other system children use the
            // parentNodeId: name.
            treeService.AddNode(apiKeyNode, systemId);
        }

        #region Hierarchy
        /// <summary>
        /// For each parent entity type, lists the child entity types registered under it. The list
        /// is built by chaining AddChildInHierarchy calls on the object HierarchyForType returns.
        /// Nothing here adds nodes.
        /// </summary>
        private static void ConfigureHierarchy(IConfigurationTreeService configurationTreeService)
        {
            // OrganizationalEntity gets RainArea and Container as folder-style children. Their
            // labels are named by resource-key strings ("LabelArea", "LabelData"), not lambdas, so
            // the compiler cannot check these keys against the resource properties.
            configurationTreeService.HierarchyForType<Lordetro.Em2s.Application.Entities.OrganizationalEntity>()
                                    .AddChildInHierarchyAsFolder<RainArea>(LocalizableString.FromResource(typeof(FendaVia.Influx.Entities.EntitiesResources), "LabelArea"))
                                    .AddChildInHierarchyAsFolder<FendaVia.Influx.Entities.Container>(LocalizableString.FromResource(typeof(FendaVia.Influx.Entities.EntitiesResources), "LabelData"));

            // GenericArea gets one child type, Area.
            configurationTreeService.HierarchyForType<FendaVia.Influx.Entities.GenericArea>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.Area>();

            // Folder registers the broadest list of child types: time series, event
            // configurations, stations, sensors, equipment, flow models, forms, weather contexts,
            // rain projects and CatchpitInlet, among others. It also lists Folder itself, which
            // lets folders sit inside folders.
            configurationTreeService.HierarchyForType<FendaVia.Influx.Entities.Folder>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.Folder>()
                                    .AddChildInHierarchy<FendaVia.Em2s.TimeSeries.TimeSeriesBase>()
                                    .AddChildInHierarchy<EventConfiguration>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.Station>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.Sensor>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.RunableEquipment>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.Gate>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.EquipmentGroup>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.MonitoringStation>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.StorageTank>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.Weir>()
                                    .AddChildInHierarchy<DataImportBase>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.Models.PumpingFlowEstimationModel>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.SteadyFlowDiagnosticModel>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.SteadyFlowModel>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.LongitudinalProfile>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.Sewer>()
                                    .AddChildInHierarchy<FendaVia.Influx.TimeSeries.ScalarTimeSeriesCopy>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.Beach>()
                                    .AddChildInHierarchy<DataEditForm>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.TimeSeriesGroup>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.WeatherContext>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.Rain.RainProject>()
                                    .AddChildInHierarchy<CatchpitInlet>();

            // PlantEntity only allows time series and event configurations as children.
            configurationTreeService.HierarchyForType<FendaVia.Influx.Entities.PlantEntity>()
                                    .AddChildInHierarchy<FendaVia.Em2s.TimeSeries.TimeSeriesBase>()
                                    .AddChildInHierarchy<EventConfiguration>();

            // Station takes equipment and groups, the three flow models, embedded flow and
            // volumes, weirs, folders and storage tanks.
            configurationTreeService.HierarchyForType<FendaVia.Influx.Entities.Station>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.Equipment>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.EquipmentGroup>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.Models.PumpingFlowEstimationModel>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.SteadyFlowDiagnosticModel>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.SteadyFlowModel>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.EmbeddedFlowAndVolumes>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.Weir>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.Folder>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.StorageTank>();

            // MonitoringStation has one child type, its measures.
            configurationTreeService.HierarchyForType<FendaVia.Influx.Entities.MonitoringStation>()
                                   .AddChildInHierarchy<FendaVia.Influx.Entities.MonitoringStationMeasure>();

            // Units go under dimensions. This matches the Dimension container added under the
            // system node.
            configurationTreeService.HierarchyForType<FendaVia.Em2s.Dimension>()
                                    .AddChildInHierarchy<FendaVia.Em2s.Unit>();

            // CollectionSewageSystem takes CollectionSystem children.
            configurationTreeService.HierarchyForType<FendaVia.Influx.Entities.CollectionSewageSystem>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.CollectionSystem>();

            // CollectionSystem lists itself as a child type, so collection systems can nest.
            configurationTreeService.HierarchyForType<FendaVia.Influx.Entities.CollectionSystem>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.CollectionSystem>();

            // Gate gets one child type, Weir.
            configurationTreeService.HierarchyForType<FendaVia.Influx.Entities.Gate>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.Weir>();

            // StorageTank takes level and piezo meters, both pumping-station types, gates and
            // weirs.
            configurationTreeService.HierarchyForType<FendaVia.Influx.Entities.StorageTank>()
                                      .AddChildInHierarchy<FendaVia.Influx.Entities.LevelMeter>()
                                      .AddChildInHierarchy<FendaVia.Influx.Entities.PiezoMeter>()
                                      .AddChildInHierarchy<FendaVia.Influx.Entities.PumpingStationOld>()
                                      .AddChildInHierarchy<FendaVia.Influx.Entities.PumpingStation>()
                                      .AddChildInHierarchy<FendaVia.Influx.Entities.Gate>()
                                      .AddChildInHierarchy<FendaVia.Influx.Entities.Weir>();

            // PumpingStationOld only takes ExternalFlowAndVolumes.
            configurationTreeService.HierarchyForType<FendaVia.Influx.Entities.PumpingStationOld>()
                                .AddChildInHierarchy<FendaVia.Influx.Entities.ExternalFlowAndVolumes>();

            // PumpingStation has the same child types as Station, except that
            // ExternalFlowAndVolumes is listed where Station lists StorageTank.
            configurationTreeService.HierarchyForType<FendaVia.Influx.Entities.PumpingStation>()
                                .AddChildInHierarchy<FendaVia.Influx.Entities.ExternalFlowAndVolumes>()
                                .AddChildInHierarchy<FendaVia.Influx.Entities.Equipment>()
                                .AddChildInHierarchy<FendaVia.Influx.Entities.EquipmentGroup>()
                                .AddChildInHierarchy<FendaVia.Influx.Entities.Models.PumpingFlowEstimationModel>()
                                .AddChildInHierarchy<FendaVia.Influx.Entities.SteadyFlowDiagnosticModel>()
                                .AddChildInHierarchy<FendaVia.Influx.Entities.SteadyFlowModel>()
                                .AddChildInHierarchy<FendaVia.Influx.Entities.EmbeddedFlowAndVolumes>()
                                .AddChildInHierarchy<FendaVia.Influx.Entities.Weir>()
                                .AddChildInHierarchy<FendaVia.Influx.Entities.Folder>()
                                .AddChildInHierarchy<FendaVia.Influx.Entities.ExternalFlowAndVolumes>();

            // AeratorGroup takes Aerator children.
            configurationTreeService.HierarchyForType<FendaVia.Influx.Entities.AeratorGroup>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.Aerator>();

            // AgitatorGroup takes Agitator children.
            configurationTreeService.HierarchyForType<FendaVia.Influx.Entities.AgitatorGroup>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.Agitator>();

            // The child type is passed as a Type argument here, not as a generic type parameter as
            // in every other rule in this method.
            configurationTreeService.HierarchyForType<FendaVia.Influx.Entities.PumpGroup>()
                                    .AddChildInHierarchy(typeof(FendaVia.Influx.Entities.Pump));

            // Catchment lists itself as a child type, so catchments can nest.
            configurationTreeService.HierarchyForType<FendaVia.Influx.Entities.Catchment>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.Catchment>();

            // CatchmentCollection takes Catchment children. This gives the rules two parent types
            // for Catchment: itself and the collection.
            configurationTreeService.HierarchyForType<FendaVia.Influx.Entities.CatchmentCollection>()
                                    .AddChildInHierarchy<FendaVia.Influx.Entities.Catchment>();
        }
        #endregion region

        /// <summary>
        /// Gets the GIS folder and adds five layer containers under it.
        /// </summary>
        private static void ConfigureGisSection(IConfigurationTreeService treeService)
        {
            // GetGisNode adds the folder to the tree itself when its lookup returns null, so no
            // separate AddNode call for the folder is needed here.
            var gisNode = GetGisNode(treeService);
            // Read once and reused as the parent id for all five containers.
            var gisNodeId = gisNode.Id;

            // Entity layers container for GisEntitiesLayer entities.
            var saveEntitiesLayersNode = EntityContainerNode.Create<FendaVia.Influx.Entities.GisEntitiesLayer>()
                                                            .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.LabelEntityLayers))
                                                            .WithName(FendaVia.Influx.Entities.EntitiesResources.LabelEntityLayers)
                                                            .Build();
            treeService.AddNode(saveEntitiesLayersNode, gisNodeId);

            // Spatial layers container for SpatialWmsRasterLayer entities.
            var spatialWmsLayer = EntityContainerNode.Create<SpatialWmsRasterLayer>()
                                                     .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.LabelSpatialLayers))
                                                     .WithName(FendaVia.Influx.Entities.EntitiesResources.LabelSpatialLayers)
                                                     .Build();
            treeService.AddNode(spatialWmsLayer, gisNodeId);

            // ExternalWmsLayer (from Create) and MapLayerGroup (from WithEntityType) share the map
            // layers container.
            var externalWmsLayerNode = EntityContainerNode.Create<ExternalWmsLayer>()
                                                          .WithEntityType(typeof(MapLayerGroup))
                                                          .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.LabelMapLayers))
                                                          .WithName(FendaVia.Influx.Entities.EntitiesResources.LabelMapLayers)
                                                          .Build();
            treeService.AddNode(externalWmsLayerNode, gisNodeId);

            // TileBaseLayer from Create and the tile layer types added through WithEntityType all
            // appear under one "tile layers" container.
            var tileBaseLayerNode = EntityContainerNode.Create<TileBaseLayer>()
                                                       .WithEntityType(typeof(ArcGISTileLayer))
                                                       .WithEntityType(typeof(TileImageLayer))
                                                       .WithEntityType(typeof(VectorTileLayer))
                                                       .WithEntityType(typeof(WmsLayer))
                                                       .WithEntityType(typeof(WmtsLayer))
                                                       .WithEntityType(typeof(XYZLayer))
                                                       .WithEntityType(typeof(ArcGISTileLayer))
                                                       .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.TileLayers))
                                                       .WithName(FendaVia.Influx.Entities.EntitiesResources.TileLayers)
                                                       .Build();
            treeService.AddNode(tileBaseLayerNode, gisNodeId);

            // Labels layer container for MeasuringStationLabelLayer entities, the fifth and last
            // node under the GIS folder.
            var labelLayerNode = EntityContainerNode.Create<FendaVia.Influx.Entities.MeasuringStationLabelLayer>()
                                                    .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.LabelsLayer))
                                                    .WithName(FendaVia.Influx.Entities.EntitiesResources.LabelsLayer)
                                                    .Build();
            treeService.AddNode(labelLayerNode, gisNodeId);            
        }

        /// <summary>
        /// Adds the projection-system and grid containers under the spatial configuration node the
        /// service provides.
        /// </summary>
        private static void ConfigureSpatialSection(IConfigurationTreeService treeService)
        {
            // Both containers below use this node's Id as parent. A null return would throw on the
            // first Id access.
            var spatialRootNode = treeService.GetSpatialConfigurationNode();

            // Projection systems container with the "layer-group" icon class.
            var projectionSystemsNode = EntityContainerNode.Create<FendaVia.Influx.Spatial.ProjectionSystem>()
                                                           .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.LabelProjections))
                                                           .WithName(FendaVia.Influx.Entities.EntitiesResources.LabelProjections)
                                                           .WithIconCssClass("layer-group")
                                                           .Build();
            treeService.AddNode(projectionSystemsNode, spatialRootNode.Id);


            // One grids container covers four grid types: RectangularRegularySpacedSpatialGrid
            // from Create, plus the irregular rectangular, unstructured and Em2s irregular grid
            // types added through WithEntityType.
            var spatialGridNode = EntityContainerNode.Create<FendaVia.Influx.Spatial.RectangularRegularySpacedSpatialGrid>()
                                                     .WithEntityType(typeof(FendaVia.Influx.Spatial.RectangularIrregularySpacedSpatialGrid))
                                                     .WithEntityType(typeof(FendaVia.Influx.Spatial.UnstructureSpatialGrid))
                                                     .WithEntityType(typeof(Em2s.IrregularSpatialGrid))
                                                     .WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.LabelGrids))
                                                     .WithName(FendaVia.Influx.Entities.EntitiesResources.LabelGrids)
                                                     .WithIconCssClass("th")
                                                     .Build();
            treeService.AddNode(spatialGridNode, spatialRootNode.Id);
        }

        /// <summary>
        /// Returns the GIS folder node. It generates an id, looks for a root node with that id that
        /// is a NodeContainerNode, and returns that node if found. Otherwise it builds a folder
        /// carrying the same id, adds it with nodeOrder 8, and returns the new node.
        /// </summary>
        private static NodeContainerNode GetGisNode(IConfigurationTreeService treeService)
        {
            // Guid.NewGuid returns a new random value on each call to this method.
            var gisNodeId = Guid.NewGuid();
            // SingleOrDefault throws InvalidOperationException if more than one root node has this
            // Id. The as cast turns a match of any other node type into null, which leads into the
            // creation branch.
            var gisNode = treeService.GetRootNodes().SingleOrDefault(n => n.Id == gisNodeId) as NodeContainerNode;
            if (gisNode is null)
            {
                // WithId(gisNodeId) gives the new folder the id that was searched for. It also
                // gets the "desktop" icon class, is shown in the advanced section, and takes its
                // labels from LabelGis.
                gisNode = NodeContainerNode.Create().WithIconCssClass("desktop").WithId(gisNodeId).WithShowInAdvancedSection(true).WithDisplayName(LocalizableString.FromResource(() => FendaVia.Influx.Entities.EntitiesResources.LabelGis)).WithName(FendaVia.Influx.Entities.EntitiesResources.LabelGis).Build();
                // Added with nodeOrder 8 and no parent, placing it between the connector and
                // hierarchy nodes (order 3) and the scheduler (order 9) in order value.
                treeService.AddNode(gisNode, nodeOrder: 8);
            }
            // The caller uses this node's Id as the parent for its layer containers, whichever
            // branch produced it.
            return gisNode;
        }
    }
}
