-- Stand-in for the Em2s platform's own tables in the installation's database, in T-SQL as SQL Server holds them:
-- the schema version of each component, the [em2s] schema (simulations, alarm samples), the platform's objects and
-- time-series data containers. The SQL Server replacement (SqlServerReplacement) runs this file before the module's
-- schema (src/Data/Influx.sql) when it creates a database.

IF SCHEMA_ID(N'em2s') IS NULL EXEC(N'CREATE SCHEMA [em2s];');
GO

CREATE TABLE [DatabaseVersion] (
    [Component] nvarchar(450) NOT NULL,
    [Version] nvarchar(50) NOT NULL,
    CONSTRAINT [PK_DatabaseVersion] PRIMARY KEY ([Component])
);
GO

CREATE TABLE [em2s].[Simulation] (
    [Id] int NOT NULL IDENTITY,
    [Name] nvarchar(max) NULL,
    [ConfigurationVersionId] int NOT NULL,
    CONSTRAINT [PK_Simulation] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [em2s].[AlarmSample] (
    [Id] bigint NOT NULL IDENTITY,
    [AlarmId] uniqueidentifier NOT NULL,
    [SimulationId] int NOT NULL,
    [StartTime] datetime NOT NULL,
    [EndTime] datetime NULL,
    [AcknowledgeTime] datetime NULL,
    [AcknowledgeUserName] nvarchar(max) NULL,
    CONSTRAINT [PK_AlarmSample] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [Object] (
    [Id] uniqueidentifier NOT NULL,
    [TypeName] nvarchar(450) NOT NULL,
    CONSTRAINT [PK_Object] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [TimeSeriesDataContainer] (
    [Id] int NOT NULL IDENTITY,
    [Name] nvarchar(450) NOT NULL,
    CONSTRAINT [PK_TimeSeriesDataContainer] PRIMARY KEY ([Id])
);
GO

INSERT INTO [TimeSeriesDataContainer] ([Name]) VALUES (N'Default');
GO
