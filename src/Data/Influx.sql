-- The Influx module's database schema, in T-SQL as SQL Server holds it: the events, the time-series instances, samples
-- and forecasts, the specialized repositories (the EF Core mappings of SpecializedRepositoryContext and
-- SqlTimeSeriesInstanceDbContext), the stored procedure the module calls and the schema version the module requires.
-- It needs the platform's tables (em2s schema, DatabaseVersion) created before it.

CREATE TABLE [InfluxEventDataGenerator] (
    [Id] int NOT NULL IDENTITY,
    [GeneratorId] uniqueidentifier NOT NULL,
    [Description] nvarchar(max) NOT NULL,
    CONSTRAINT [PK_InfluxEventDataGenerator] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [InfluxEvent] (
    [Id] bigint NOT NULL IDENTITY,
    [DataGeneratorId] int NOT NULL,
    [EntityId] uniqueidentifier NOT NULL,
    [DefinitionId] uniqueidentifier NOT NULL,
    [DetectedTime] datetime2 NOT NULL,
    [Severity] tinyint NOT NULL,
    [ManuallyChanged] bit NOT NULL,
    [Status] tinyint NOT NULL,
    [StartTime] datetime2 NOT NULL,
    [EndTime] datetime2 NULL,
    [Quantification] float NOT NULL,
    CONSTRAINT [PK_InfluxEvent] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_InfluxEvent_InfluxEventDataGenerator_DataGeneratorId] FOREIGN KEY ([DataGeneratorId]) REFERENCES [InfluxEventDataGenerator] ([Id])
);
GO

CREATE TABLE [InfluxEventOccurrence] (
    [Id] bigint NOT NULL IDENTITY,
    [EventId] bigint NOT NULL,
    [StartTime] datetime2 NOT NULL,
    [EndTime] datetime2 NOT NULL,
    [Quantification] float NOT NULL,
    [Source] tinyint NOT NULL,
    [SourceDetail] nvarchar(max) NOT NULL,
    CONSTRAINT [PK_InfluxEventOccurrence] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_InfluxEventOccurrence_InfluxEvent_EventId] FOREIGN KEY ([EventId]) REFERENCES [InfluxEvent] ([Id])
);
GO

CREATE INDEX [IX_InfluxEventOccurrence_EventId] ON [InfluxEventOccurrence] ([EventId]);
GO

CREATE TABLE [TimeSeriesInstance] (
    [Id] int NOT NULL IDENTITY,
    [DataContainerId] int NOT NULL,
    [TimeSeriesId] uniqueidentifier NOT NULL,
    CONSTRAINT [PK_TimeSeriesInstance] PRIMARY KEY ([Id])
);
GO

CREATE UNIQUE INDEX [IX_TimeSeriesInstance_DataContainerId_TimeSeriesId] ON [TimeSeriesInstance] ([DataContainerId], [TimeSeriesId]);
GO

CREATE TABLE [TimeSeriesDataSampleDouble] (
    [InstanceId] int NOT NULL,
    [time] datetime2 NOT NULL,
    [Value] float NULL,
    [IsMissing] bit NOT NULL,
    [IsValid] bit NOT NULL,
    [Status] tinyint NOT NULL,
    [Quality] tinyint NOT NULL,
    [UpdatedTime] datetime2 NOT NULL,
    [Tags] nvarchar(max) NULL,
    CONSTRAINT [PK_TimeSeriesDataSampleDouble] PRIMARY KEY ([InstanceId], [time]),
    CONSTRAINT [FK_TimeSeriesDataSampleDouble_TimeSeriesInstance_InstanceId] FOREIGN KEY ([InstanceId]) REFERENCES [TimeSeriesInstance] ([Id])
);
GO

CREATE TABLE [TimeSeriesDataSampleHistoryDouble] (
    [InstanceId] int NOT NULL,
    [time] datetime2 NOT NULL,
    [Value] float NULL,
    [IsMissing] bit NOT NULL,
    [IsValid] bit NOT NULL,
    [Status] tinyint NOT NULL,
    [Quality] tinyint NOT NULL,
    [UpdatedTime] datetime2 NOT NULL,
    [Tags] nvarchar(max) NULL,
    CONSTRAINT [FK_TimeSeriesDataSampleHistoryDouble_TimeSeriesInstance_InstanceId] FOREIGN KEY ([InstanceId]) REFERENCES [TimeSeriesInstance] ([Id])
);
GO

CREATE INDEX [IX_TimeSeriesDataSampleHistoryDouble_InstanceId_time] ON [TimeSeriesDataSampleHistoryDouble] ([InstanceId], [time]);
GO

CREATE TABLE [TimeSeriesForecastDouble] (
    [Id] int NOT NULL IDENTITY,
    [InstanceId] int NOT NULL,
    [time] datetime2 NOT NULL,
    CONSTRAINT [PK_TimeSeriesForecastDouble] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_TimeSeriesForecastDouble_TimeSeriesInstance_InstanceId] FOREIGN KEY ([InstanceId]) REFERENCES [TimeSeriesInstance] ([Id])
);
GO

CREATE UNIQUE INDEX [IX_TimeSeriesForecastDouble_InstanceId_time] ON [TimeSeriesForecastDouble] ([InstanceId], [time]);
GO

CREATE TABLE [TimeSeriesForecastDataSampleDouble] (
    [ForecastId] int NOT NULL,
    [time] datetime2 NOT NULL,
    [Value] float NULL,
    [IsMissing] bit NOT NULL,
    [IsValid] bit NOT NULL,
    [Status] tinyint NOT NULL,
    [Quality] tinyint NOT NULL,
    [UpdatedTime] datetime2 NOT NULL,
    [Tags] nvarchar(max) NULL,
    CONSTRAINT [PK_TimeSeriesForecastDataSampleDouble] PRIMARY KEY ([ForecastId], [time]),
    CONSTRAINT [FK_TimeSeriesForecastDataSampleDouble_TimeSeriesForecastDouble_ForecastId] FOREIGN KEY ([ForecastId]) REFERENCES [TimeSeriesForecastDouble] ([Id]) ON DELETE CASCADE
);
GO

CREATE TABLE [TimeSeriesForecastDataSampleHistoryDouble] (
    [InstanceId] int NOT NULL,
    [time] datetime2 NOT NULL,
    [Value] float NULL,
    [IsMissing] bit NOT NULL,
    [IsValid] bit NOT NULL,
    [Status] tinyint NOT NULL,
    [Quality] tinyint NOT NULL,
    [UpdatedTime] datetime2 NOT NULL,
    [Tags] nvarchar(max) NULL,
    CONSTRAINT [FK_TimeSeriesForecastDataSampleHistoryDouble_TimeSeriesInstance_InstanceId] FOREIGN KEY ([InstanceId]) REFERENCES [TimeSeriesInstance] ([Id])
);
GO

CREATE INDEX [IX_TimeSeriesForecastDataSampleHistoryDouble_InstanceId_time] ON [TimeSeriesForecastDataSampleHistoryDouble] ([InstanceId], [time]);
GO

CREATE TABLE [TimeSeriesDataSampleBinary] (
    [InstanceId] int NOT NULL,
    [time] datetime2 NOT NULL,
    [Value] varbinary(max) NULL,
    [IsMissing] bit NOT NULL,
    [IsValid] bit NOT NULL,
    [Status] tinyint NOT NULL,
    [Quality] tinyint NOT NULL,
    [UpdatedTime] datetime2 NOT NULL,
    [Tags] nvarchar(max) NULL,
    CONSTRAINT [PK_TimeSeriesDataSampleBinary] PRIMARY KEY ([InstanceId], [time]),
    CONSTRAINT [FK_TimeSeriesDataSampleBinary_TimeSeriesInstance_InstanceId] FOREIGN KEY ([InstanceId]) REFERENCES [TimeSeriesInstance] ([Id])
);
GO

CREATE TABLE [TimeSeriesDataSampleHistoryBinary] (
    [InstanceId] int NOT NULL,
    [time] datetime2 NOT NULL,
    [Value] varbinary(max) NULL,
    [IsMissing] bit NOT NULL,
    [IsValid] bit NOT NULL,
    [Status] tinyint NOT NULL,
    [Quality] tinyint NOT NULL,
    [UpdatedTime] datetime2 NOT NULL,
    [Tags] nvarchar(max) NULL,
    CONSTRAINT [FK_TimeSeriesDataSampleHistoryBinary_TimeSeriesInstance_InstanceId] FOREIGN KEY ([InstanceId]) REFERENCES [TimeSeriesInstance] ([Id])
);
GO

CREATE INDEX [IX_TimeSeriesDataSampleHistoryBinary_InstanceId_time] ON [TimeSeriesDataSampleHistoryBinary] ([InstanceId], [time]);
GO

CREATE TABLE [TimeSeriesForecastBinary] (
    [Id] int NOT NULL IDENTITY,
    [InstanceId] int NOT NULL,
    [time] datetime2 NOT NULL,
    CONSTRAINT [PK_TimeSeriesForecastBinary] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_TimeSeriesForecastBinary_TimeSeriesInstance_InstanceId] FOREIGN KEY ([InstanceId]) REFERENCES [TimeSeriesInstance] ([Id])
);
GO

CREATE UNIQUE INDEX [IX_TimeSeriesForecastBinary_InstanceId_time] ON [TimeSeriesForecastBinary] ([InstanceId], [time]);
GO

CREATE TABLE [TimeSeriesForecastDataSampleBinary] (
    [ForecastId] int NOT NULL,
    [time] datetime2 NOT NULL,
    [Value] varbinary(max) NULL,
    [IsMissing] bit NOT NULL,
    [IsValid] bit NOT NULL,
    [Status] tinyint NOT NULL,
    [Quality] tinyint NOT NULL,
    [UpdatedTime] datetime2 NOT NULL,
    [Tags] nvarchar(max) NULL,
    CONSTRAINT [PK_TimeSeriesForecastDataSampleBinary] PRIMARY KEY ([ForecastId], [time]),
    CONSTRAINT [FK_TimeSeriesForecastDataSampleBinary_TimeSeriesForecastBinary_ForecastId] FOREIGN KEY ([ForecastId]) REFERENCES [TimeSeriesForecastBinary] ([Id]) ON DELETE CASCADE
);
GO

CREATE TABLE [TimeSeriesForecastDataSampleHistoryBinary] (
    [InstanceId] int NOT NULL,
    [time] datetime2 NOT NULL,
    [Value] varbinary(max) NULL,
    [IsMissing] bit NOT NULL,
    [IsValid] bit NOT NULL,
    [Status] tinyint NOT NULL,
    [Quality] tinyint NOT NULL,
    [UpdatedTime] datetime2 NOT NULL,
    [Tags] nvarchar(max) NULL,
    CONSTRAINT [FK_TimeSeriesForecastDataSampleHistoryBinary_TimeSeriesInstance_InstanceId] FOREIGN KEY ([InstanceId]) REFERENCES [TimeSeriesInstance] ([Id])
);
GO

CREATE INDEX [IX_TimeSeriesForecastDataSampleHistoryBinary_InstanceId_time] ON [TimeSeriesForecastDataSampleHistoryBinary] ([InstanceId], [time]);
GO

CREATE TABLE [Document] (
    [Id] uniqueidentifier NOT NULL,
    [Name] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [DocumentType] nvarchar(max) NULL,
    [DocumentContent] varbinary(max) NULL,
    [SiteId] int NOT NULL,
    CONSTRAINT [PK_Document] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [DocumentObject] (
    [ObjectId] uniqueidentifier NOT NULL,
    [DocumentId] uniqueidentifier NOT NULL,
    CONSTRAINT [PK_DocumentObject] PRIMARY KEY ([ObjectId], [DocumentId])
);
GO

CREATE TABLE [File] (
    [Id] uniqueidentifier NOT NULL,
    [Repository] nvarchar(max) NULL,
    [Name] nvarchar(max) NULL,
    [CreationTime] datetime2 NOT NULL,
    [LastWriteTime] datetime2 NOT NULL,
    [MimeType] nvarchar(max) NULL,
    CONSTRAINT [PK_File] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [FluxDiagram] (
    [Id] uniqueidentifier NOT NULL,
    [Name] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [HierarchyParentsSettings] nvarchar(max) NULL,
    [DiagramSettings] nvarchar(max) NULL,
    CONSTRAINT [PK_FluxDiagram] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [HydraulicEvent] (
    [Id] uniqueidentifier NOT NULL,
    [ParentId] uniqueidentifier NULL,
    [StartDate] datetime2 NOT NULL,
    [EndDate] datetime2 NULL,
    [SimulationId] int NULL,
    [DefinitionId] uniqueidentifier NULL,
    [AreaId] uniqueidentifier NOT NULL,
    CONSTRAINT [PK_HydraulicEvent] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [InfluxUserPreferences] (
    [LoginName] nvarchar(450) NOT NULL,
    [Setting] nvarchar(450) NOT NULL,
    [Configuration] nvarchar(max) NULL,
    CONSTRAINT [PK_InfluxUserPreferences] PRIMARY KEY ([LoginName], [Setting])
);
GO

CREATE TABLE [ModelExecution] (
    [Id] int NOT NULL IDENTITY,
    [SimulationId] int NOT NULL,
    [ModelId] uniqueidentifier NOT NULL,
    [TypeName] nvarchar(max) NULL,
    [Name] nvarchar(max) NULL,
    [TimeOfForecast] datetime2 NOT NULL,
    [Forecast] int NOT NULL,
    [Hindcast] int NOT NULL,
    [ModelVersion] nvarchar(max) NULL,
    [SystemStartTime] datetime2 NOT NULL,
    [SystemEndTime] datetime2 NULL,
    [Sucess] bit NOT NULL,
    [Messages] nvarchar(max) NULL,
    [Errors] nvarchar(max) NULL,
    [ExtendedProperties] nvarchar(max) NULL,
    [PreviousRun] int NULL,
    [ScenarioId] uniqueidentifier NULL,
    CONSTRAINT [PK_ModelExecution] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [RainEvent] (
    [Id] bigint NOT NULL IDENTITY,
    [EntityId] uniqueidentifier NOT NULL,
    [StartTime] datetime2 NOT NULL,
    [EndTime] datetime2 NULL,
    [Duration] int NULL,
    [Accumulation] float NULL,
    [Intensity] float NULL,
    [ReturnPeriod] nvarchar(max) NULL,
    [VariationCoefficient] float NULL,
    [Qualification] nvarchar(max) NULL,
    [DryPeriod] int NULL,
    [Types] nvarchar(max) NULL,
    CONSTRAINT [PK_RainEvent] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [SiteSetting] (
    [SiteId] int NOT NULL,
    [KeyName] nvarchar(450) NOT NULL,
    [StringValue] nvarchar(max) NULL,
    [DoubleValue] float NULL,
    [IntValue] int NULL,
    [BoolValue] bit NULL,
    CONSTRAINT [PK_SiteSetting] PRIMARY KEY ([KeyName], [SiteId])
);
GO

CREATE TABLE [TimeSeriesByDataContainer] (
    [TimeSeriesId] uniqueidentifier NOT NULL,
    [DataContainerId] int NOT NULL,
    CONSTRAINT [PK_TimeSeriesByDataContainer] PRIMARY KEY ([TimeSeriesId], [DataContainerId])
);
GO

CREATE TABLE [TimeSeriesComment] (
    [Id] int NOT NULL IDENTITY,
    [TimeSeriesId] uniqueidentifier NOT NULL,
    [SimulationId] int NULL,
    [Comment] nvarchar(max) NULL,
    [CommentDetails] nvarchar(max) NULL,
    [StartDate] datetime2 NOT NULL,
    [EndDate] datetime2 NOT NULL,
    [ChangeDate] datetime2 NOT NULL,
    [UserName] nvarchar(max) NULL,
    CONSTRAINT [PK_TimeSeriesComment] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [TimeSeriesDataTracker] (
    [OwnerId] uniqueidentifier NOT NULL,
    [SimulationId] int NOT NULL,
    [TimeSeriesId] uniqueidentifier NOT NULL,
    [StartTime] datetime2 NOT NULL,
    [EndTime] datetime2 NOT NULL,
    CONSTRAINT [PK_TimeSeriesDataTracker] PRIMARY KEY ([OwnerId], [SimulationId], [TimeSeriesId])
);
GO

CREATE TABLE [VersionedStringRepository] (
    [Id] uniqueidentifier NOT NULL,
    [StartConfigurationVersionId] int NOT NULL,
    [EndConfigurationVersionId] int NULL,
    [ParentId] uniqueidentifier NULL,
    [RepositoryName] nvarchar(max) NULL,
    [Name] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [SerializedConfiguration] nvarchar(max) NULL,
    CONSTRAINT [PK_VersionedStringRepository] PRIMARY KEY ([Id], [StartConfigurationVersionId])
);
GO

CREATE TABLE [FileContent] (
    [FileId] uniqueidentifier NOT NULL,
    [Version] datetime2 NOT NULL,
    [Content] varbinary(max) NULL,
    CONSTRAINT [PK_FileContent] PRIMARY KEY ([FileId], [Version]),
    CONSTRAINT [FK_FileContent_File_FileId] FOREIGN KEY ([FileId]) REFERENCES [File] ([Id]) ON DELETE CASCADE
);
GO

CREATE TABLE [MenuItem] (
    [Id] uniqueidentifier NOT NULL,
    [Parent] uniqueidentifier NULL,
    [Name] nvarchar(max) NULL,
    [LocalizableName] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [LocalizableDescription] nvarchar(max) NULL,
    [Order] int NOT NULL,
    [Roles] nvarchar(max) NULL,
    [IconName] nvarchar(max) NULL,
    [FileViewId] uniqueidentifier NULL,
    [RouterLink] nvarchar(max) NULL,
    [Url] nvarchar(max) NULL,
    [RestrictedToProfiles] nvarchar(max) NULL,
    CONSTRAINT [PK_MenuItem] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_MenuItem_File_FileViewId] FOREIGN KEY ([FileViewId]) REFERENCES [File] ([Id]),
    CONSTRAINT [FK_MenuItem_MenuItem_Parent] FOREIGN KEY ([Parent]) REFERENCES [MenuItem] ([Id])
);
GO

CREATE TABLE [HydraulicEventValue] (
    [Id] bigint NOT NULL IDENTITY,
    [DefinitionId] uniqueidentifier NOT NULL,
    [HydraulicEventId] uniqueidentifier NOT NULL,
    [ReferenceValue] float NOT NULL,
    [ValueIdentifier] nvarchar(max) NULL,
    CONSTRAINT [PK_HydraulicEventValue] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_HydraulicEventValue_HydraulicEvent_HydraulicEventId] FOREIGN KEY ([HydraulicEventId]) REFERENCES [HydraulicEvent] ([Id]) ON DELETE CASCADE
);
GO

CREATE TABLE [InfluxOfflineSimulation] (
    [SimulationId] int NOT NULL,
    [StartDate] datetime2 NOT NULL,
    [EndDate] datetime2 NOT NULL,
    [IsArchived] bit NOT NULL,
    [IsLocked] bit NOT NULL,
    [TemplateId] uniqueidentifier NULL,
    [Deleted] bit NOT NULL,
    [IsInitialized] bit NOT NULL,
    [IsSimulated] bit NOT NULL,
    [IsInError] bit NOT NULL,
    [ErrorMessage] nvarchar(max) NULL,
    CONSTRAINT [PK_InfluxOfflineSimulation] PRIMARY KEY ([SimulationId]),
    CONSTRAINT [FK_InfluxOfflineSimulation_Simulation_SimulationId] FOREIGN KEY ([SimulationId]) REFERENCES [em2s].[Simulation] ([Id]) ON DELETE CASCADE
);
GO

CREATE TABLE [InfluxUserSimulation] (
    [SimulationId] int NOT NULL,
    [ParentSimulationId] int NULL,
    [Time] datetime2 NOT NULL,
    [TemplateId] uniqueidentifier NOT NULL,
    [SubScenarioId] uniqueidentifier NULL,
    [Description] nvarchar(max) NULL,
    [UserLoginName] nvarchar(max) NULL,
    [UserFullName] nvarchar(max) NULL,
    [Deleted] bit NOT NULL,
    [Initialized] bit NOT NULL,
    [AssignedToRealTime] bit NOT NULL,
    [Status] int NOT NULL,
    [ReadOnly] bit NOT NULL,
    CONSTRAINT [PK_InfluxUserSimulation] PRIMARY KEY ([SimulationId]),
    CONSTRAINT [FK_InfluxUserSimulation_Simulation_SimulationId] FOREIGN KEY ([SimulationId]) REFERENCES [em2s].[Simulation] ([Id]) ON DELETE CASCADE
);
GO

CREATE TABLE [InfluxUserSimulationLogs] (
    [SimulationId] int NOT NULL,
    [Time] datetime2 NOT NULL,
    [Operation] nvarchar(max) NULL,
    CONSTRAINT [PK_InfluxUserSimulationLogs] PRIMARY KEY ([SimulationId], [Time]),
    CONSTRAINT [FK_InfluxUserSimulationLogs_InfluxUserSimulation_SimulationId] FOREIGN KEY ([SimulationId]) REFERENCES [InfluxUserSimulation] ([SimulationId]) ON DELETE CASCADE
);
GO

CREATE TABLE [InfluxUserSimulationTimeSeriesChanges] (
    [SimulationId] int NOT NULL,
    [TimeSeriesId] uniqueidentifier NOT NULL,
    [StartTime] datetime2 NOT NULL,
    [EndTime] datetime2 NOT NULL,
    CONSTRAINT [PK_InfluxUserSimulationTimeSeriesChanges] PRIMARY KEY ([SimulationId], [TimeSeriesId]),
    CONSTRAINT [FK_InfluxUserSimulationTimeSeriesChanges_InfluxUserSimulation_SimulationId] FOREIGN KEY ([SimulationId]) REFERENCES [InfluxUserSimulation] ([SimulationId]) ON DELETE CASCADE
);
GO

CREATE INDEX [IX_HydraulicEventValue_HydraulicEventId] ON [HydraulicEventValue] ([HydraulicEventId]);
GO

CREATE INDEX [IX_MenuItem_FileViewId] ON [MenuItem] ([FileViewId]);
GO

CREATE INDEX [IX_MenuItem_Parent] ON [MenuItem] ([Parent]);
GO

CREATE PROCEDURE [CleanTimeSeriesDataTracker]
AS
BEGIN
    DELETE FROM [TimeSeriesDataTracker];
END
GO

INSERT INTO [DatabaseVersion] ([Component], [Version]) VALUES (N'Influx', N'1.0');
GO
