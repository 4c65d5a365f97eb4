/*
 * Entity classes for the specialized repositories' tables: files with content and menu items,
 * hydraulic events with reference values, user and offline simulations with logs and time-series
 * changes, simulation records, rain events and site settings. Each class holds column properties
 * plus virtual navigation properties joining a parent side to its child side. Where a class has a
 * constructor, it only fills child collections with empty HashSets, so children can be added to a
 * new instance without a null check.
 */
namespace FendaVia.Influx.SpecializedRepositories
{
    /// <summary>
    /// Content bytes for one file, tied to its FileDatabase row through FileId and stamped with a
    /// DateTime Version; a file's FileContent collection can hold several of these rows.
    /// </summary>
    public class FileContentDatabase
    {

        public System.Guid FileId
        {
            get;
            set;
        }

        public System.DateTime Version
        {
            get;
            set;
        }

        public byte[] Content
        {
            get;
            set;
        }

        /// <summary>
        /// Reference Parent: FileContentDatabase_File
        /// </summary>
        public virtual FileDatabase File
        {
            get;
            set;
        }
    }

    /// <summary>
    /// A stored file described by repository name, file name, MIME type and two timestamps,
    /// reaching both its content rows and the menu items whose File reference points at it.
    /// </summary>
    public class FileDatabase
    {
        /// <summary>
        /// Starts both child collections empty so content rows and menu items can be added to a new
        /// file through Add.
        /// </summary>
        public FileDatabase ()
        {
            FileContent = new System.Collections.Generic.HashSet<FileContentDatabase>();
            MenuItem = new System.Collections.Generic.HashSet<MenuItemDatabase>();
        } 
		

        public System.Guid Id
        {
            get;
            set;
        }

        public string Repository
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public System.DateTime CreationTime
        {
            get;
            set;
        }

        public System.DateTime LastWriteTime
        {
            get;
            set;
        }

        public string MimeType
        {
            get;
            set;
        }

        /// <summary>
        /// Reference Child: FileContentDatabase_File
        /// </summary>
        public virtual System.Collections.Generic.ICollection<FileContentDatabase> FileContent
        {
            get;
            set;
        }
 
        /// <summary>
        /// Reference Child: MenuItemDatabase_File
        /// </summary>
        public virtual System.Collections.Generic.ICollection<MenuItemDatabase> MenuItem
        {
            get;
            set;
        }
 
    }

    /// <summary>
    /// A hydraulic event for one area from StartDate; EndDate, SimulationId, DefinitionId and
    /// ParentId are nullable, so any of them may be absent.
    /// </summary>
    public class HydraulicEventDatabase
    {

        public System.Guid Id
        {
            get;
            set;
        }

        public System.Nullable<System.Guid> ParentId
        {
            get;
            set;
        }

        public System.DateTime StartDate
        {
            get;
            set;
        }

        public System.Nullable<System.DateTime> EndDate
        {
            get;
            set;
        }

        public System.Nullable<int> SimulationId
        {
            get;
            set;
        }

        public System.Nullable<System.Guid> DefinitionId
        {
            get;
            set;
        }

        public System.Guid AreaId
        {
            get;
            set;
        }

        /// <summary>
        /// Reference Child: HydraulicEventValueDatabase_HydraulicEvent
        /// </summary>
        public virtual System.Collections.ObjectModel.Collection<HydraulicEventValueDatabase> ReferenceValues
        {
            get;
            set;
        }


    }

    /// <summary>
    /// A single numeric reference value of a hydraulic event; HydraulicEventId has the Guid type of
    /// HydraulicEventDatabase.Id and pairs with the HydraulicEvent reference below.
    /// </summary>
    public class HydraulicEventValueDatabase
    {

        public long Id
        {
            get;
            set;
        }

        public System.Guid DefinitionId
        {
            get;
            set;
        }

        public System.Guid HydraulicEventId
        {
            get;
            set;
        }

        public double ReferenceValue
        {
            get;
            set;
        }

        public string ValueIdentifier
        {
            get;
            set;
        }

        /// <summary>
        /// Reference Parent: HydraulicEventValueDatabase_HydraulicEvent
        /// </summary>
        public virtual HydraulicEventDatabase HydraulicEvent
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Run state of an offline simulation, tied to its SimulationDatabase row through SimulationId.
    /// The Boolean flags are separate columns, and this class ties none of them to another, nor
    /// ErrorMessage to IsInError.
    /// </summary>
    public class InfluxOfflineSimulationDatabase
    {

        public System.Int32 SimulationId
        {
            get;
            set;
        }

        public System.DateTime StartDate
        {
            get;
            set;
        }

        public System.DateTime EndDate
        {
            get;
            set;
        }

        public System.Boolean IsArchived
        {
            get;
            set;
        }

        public System.Boolean IsLocked
        {
            get;
            set;
        }

        public System.Nullable<System.Guid> TemplateId
        {
            get;
            set;
        }

        public System.Boolean Deleted
        {
            get;
            set;
        }

        public System.Boolean IsInitialized
        {
            get;
            set;
        }

        public System.Boolean IsSimulated
        {
            get;
            set;
        }

        public System.Boolean IsInError
        {
            get;
            set;
        }

        public string ErrorMessage
        {
            get;
            set;
        }

        /// <summary>
        /// Reference Parent: InfluxOfflineSimulationDatabase_Simulation
        /// </summary>
        public virtual SimulationDatabase Simulation
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Preferences of a user kept entirely in string columns, so any structure inside Configuration
    /// is built and parsed by the callers, not by this class.
    /// </summary>
    public class InfluxUserPreferencesDatabase
    {

        /// <summary>
        /// Login de l'utilisateur
        /// </summary>
        public string LoginName
        {
            get;
            set;
        }

        public string Setting
        {
            get;
            set;
        }

        /// <summary>
        /// préférences de l'utilisateur
        /// </summary>
        public string Configuration
        {
            get;
            set;
        }


    }

    /// <summary>
    /// A user's simulation with optional parent simulation, template, optional sub-scenario, the
    /// user's login and full name, status and flags, plus time-series changes and operation logs as
    /// children.
    /// </summary>
    public class InfluxUserSimulationDatabase
    {
        /// <summary>
        /// Starts both child collections empty so changes and logs can be added to a new simulation
        /// through Add.
        /// </summary>
        public InfluxUserSimulationDatabase ()
        {
            this.InfluxUserSimulationTimeSeriesChanges = new System.Collections.Generic.HashSet<InfluxUserSimulationTimeSeriesChanges> ();
            InfluxUserSimulationLogs = new System.Collections.Generic.HashSet<InfluxUserSimulationLogsDatabase>();
        } 
		
        /// <summary>
        /// Identifiant de la simulation
        /// </summary>
        public System.Int32 SimulationId
        {
            get;
            set;
        }

        /// <summary>
        /// identifiantde la simulation parente
        /// </summary>
        public System.Nullable<System.Int32> ParentSimulationId
        {
            get;
            set;
        }

        public System.DateTime Time
        {
            get;
            set;
        }

        public System.Guid TemplateId
        {
            get;
            set;
        }

        public System.Nullable<System.Guid> SubScenarioId
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public string UserLoginName
        {
            get;
            set;
        }

        public string UserFullName
        {
            get;
            set;
        }

        public System.Boolean Deleted
        {
            get;
            set;
        }

        public System.Boolean Initialized
        {
            get;
            set;
        }

        public System.Boolean AssignedToRealTime
        {
            get;
            set;
        }

        public FendaVia.Influx.Simulation.InfluxUserSimulationStatus Status
        {
            get;
            set;
        }

        public System.Boolean ReadOnly
        {
            get;
            set;
        }

        /// <summary>
        /// Reference Parent: InfluxUserSimulationDatabase_Simulation
        /// </summary>
        public virtual SimulationDatabase Simulation
        {
            get;
            set;
        }
 
        /// <summary>
        /// Reference Child: InfluxUserSimulationTimeSeriesChanges_InfluxUserSimulation
        /// </summary>
        public virtual System.Collections.Generic.ICollection<InfluxUserSimulationTimeSeriesChanges> InfluxUserSimulationTimeSeriesChanges
        {
            get;
            set;
        }
 
        /// <summary>
        /// Reference Child: InfluxUserSimulationLogsDatabase_InfluxUserSimulation
        /// </summary>
        public virtual System.Collections.Generic.ICollection<InfluxUserSimulationLogsDatabase> InfluxUserSimulationLogs
        {
            get;
            set;
        }
 
    }

    /// <summary>
    /// One logged operation of a user simulation at a point in time, linked back to its
    /// InfluxUserSimulationDatabase through SimulationId.
    /// </summary>
    public class InfluxUserSimulationLogsDatabase
    {

        public System.Int32 SimulationId
        {
            get;
            set;
        }

        public System.DateTime Time
        {
            get;
            set;
        }

        public string Operation
        {
            get;
            set;
        }

        /// <summary>
        /// Reference Parent: InfluxUserSimulationLogsDatabase_InfluxUserSimulation
        /// </summary>
        public virtual InfluxUserSimulationDatabase InfluxUserSimulation
        {
            get;
            set;
        }
    }

    /// <summary>
    /// A time series Id with a StartTime–EndTime span attached to a user simulation; both ends are
    /// non-nullable, so every row carries a closed span.
    /// </summary>
    public class InfluxUserSimulationTimeSeriesChanges
    {

        public System.Int32 SimulationId
        {
            get;
            set;
        }

        public System.Guid TimeSeriesId
        {
            get;
            set;
        }

        public System.DateTime StartTime
        {
            get;
            set;
        }

        public System.DateTime EndTime
        {
            get;
            set;
        }

        /// <summary>
        /// Reference Parent: InfluxUserSimulationTimeSeriesChanges_InfluxUserSimulation
        /// </summary>
        public virtual InfluxUserSimulationDatabase InfluxUserSimulation
        {
            get;
            set;
        }
    }

    /// <summary>
    /// A nestable menu entry: Children and ParentMenuItem link menu items to one another, and File
    /// points at a FileDatabase row. Order is a plain int with no uniqueness rule here.
    /// </summary>
    public class MenuItemDatabase
    {
        /// <summary>
        /// Starts Children empty so sub-items can be added to a new menu item through Add.
        /// </summary>
        public MenuItemDatabase ()
        {
            Children = new System.Collections.Generic.HashSet<MenuItemDatabase>();
        } 
		
        public System.Guid Id
        {
            get;
            set;
        }

        public System.Nullable<System.Guid> Parent
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string LocalizableName
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public string LocalizableDescription
        {
            get;
            set;
        }

        public int Order
        {
            get;
            set;
        }

        public string Roles
        {
            get;
            set;
        }

        public string IconName
        {
            get;
            set;
        }

        public System.Nullable<System.Guid> FileViewId
        {
            get;
            set;
        }

        public string RouterLink
        {
            get;
            set;
        }

        public string Url
        {
            get;
            set;
        }

        public string RestrictedToProfiles
        {
            get;
            set;
        }

        /// <summary>
        /// Reference Parent: MenuItemDatabase_File
        /// </summary>
        public virtual FileDatabase File
        {
            get;
            set;
        }
 
        /// <summary>
        /// Reference Child: MenuItemDatabase_ParentMenuItem
        /// </summary>
        public virtual System.Collections.Generic.ICollection<MenuItemDatabase> Children
        {
            get;
            set;
        }

        /// <summary>
        /// Reference Parent: MenuItemDatabase_ParentMenuItem
        /// </summary>
        public virtual MenuItemDatabase ParentMenuItem
        {
            get;
            set;
        }
 
    }

    /// <summary>
    /// Row behind RainEventRepository: SaveRainEvent finds an existing row by EntityId and
    /// StartTime and reads Id back after SaveChanges, while GetRainEvents filters on Id, EntityId
    /// and the two times.
    /// </summary>
    public class RainEventDatabase
    {

        public long Id
        {
            get;
            set;
        }

        public System.Guid EntityId
        {
            get;
            set;
        }

        public System.DateTime StartTime
        {
            get;
            set;
        }

        /// <summary>
        /// Null means no end yet: a two-bound query keeps such a row whenever its end lies after
        /// the row's StartTime, and end-only queries drop it. SaveRainEvent never writes null here.
        /// </summary>
        public System.Nullable<System.DateTime> EndTime
        {
            get;
            set;
        }

        /// <summary>
        /// Whole minutes, truncated by SaveRainEvent: 47 min 50 s is stored as 47. Like DryPeriod,
        /// it is written only when the model has a value.
        /// </summary>
        public System.Nullable<int> Duration
        {
            get;
            set;
        }

        /// <summary>
        /// Copied from the model on every save, as are Intensity and VariationCoefficient, unlike
        /// the fields written only when present.
        /// </summary>
        public System.Nullable<double> Accumulation
        {
            get;
            set;
        }

        public System.Nullable<double> Intensity
        {
            get;
            set;
        }

        /// <summary>
        /// Text produced by RainEvent.SerializeReturnPeriod.
        /// </summary>
        public string ReturnPeriod
        {
            get;
            set;
        }

        public System.Nullable<double> VariationCoefficient
        {
            get;
            set;
        }

        /// <summary>
        /// Text produced by RainEvent.SerializeAccumulations.
        /// </summary>
        public string Qualification
        {
            get;
            set;
        }

        public System.Nullable<int> DryPeriod
        {
            get;
            set;
        }

        /// <summary>
        /// Text produced by RainEvent.SerializeRainType.
        /// </summary>
        public string Types
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Simulation record shared by user and offline simulation rows; this side holds at most one of
    /// each, as a single reference rather than a collection.
    /// </summary>
    public class SimulationDatabase
    {

        public System.Int32 Id
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public System.Int32 ConfigurationVersionId
        {
            get;
            set;
        }

        /// <summary>
        /// Reference Child: InfluxUserSimulationDatabase_Simulation
        /// </summary>
        public virtual InfluxUserSimulationDatabase InfluxUserSimulation
        {
            get;
            set;
        }
 
        /// <summary>
        /// Reference Child: InfluxOfflineSimulationDatabase_Simulation
        /// </summary>
        public virtual InfluxOfflineSimulationDatabase InfluxOfflineSimulation
        {
            get;
            set;
        }
    }

    /// <summary>
    /// One setting per site and key: SiteSettingRepository looks rows up by SiteId and KeyName and
    /// writes only the column matching the overload called, so one row can carry values in several
    /// columns.
    /// </summary>
    public class SiteSettingDatabase
    {

        public System.Int32 SiteId
        {
            get;
            set;
        }

        public string KeyName
        {
            get;
            set;
        }

        /// <summary>
        /// Null, empty or whitespace counts as unset, so GetValue returns the caller's default.
        /// </summary>
        public string StringValue
        {
            get;
            set;
        }

        /// <summary>
        /// A null here, in IntValue or in BoolValue makes the matching GetValue overload return the
        /// caller's default.
        /// </summary>
        public System.Nullable<double> DoubleValue
        {
            get;
            set;
        }

        public System.Nullable<int> IntValue
        {
            get;
            set;
        }

        public bool? BoolValue
        {
            get;
            set;
        }

    }
}
