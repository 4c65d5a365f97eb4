// Stand-in for the Em2s platform's execution application: its execution manager holds the entity store,
// and it exposes the model metadata.
using FendaVia.Em2s.Metadata;

namespace FendaVia.Em2s.Execution
{
    /// <summary>Runs the loaded configuration.</summary>
    public partial interface IExecutionManager
    {
        IEntityStore EntityStore { get; }
    }

    /// <summary>The execution application.</summary>
    public partial interface IExecutionApplication
    {
        IExecutionManager ExecutionManager { get; }
    }

    /// <summary>The entities of the execution, as a repository.</summary>
    public partial interface IExecutionRepository
    {
        IEntityStore EntityStore { get; }
    }

    public partial class ExecutionApplication : IExecutionApplication, IExecutionManager, IMetadataApplication, IExecutionRepository
    {
        public ExecutionApplication(IEntityStore entityStore, IModelMetadata model)
        {
            EntityStore = entityStore;
            Model = model;
        }

        public IEntityStore EntityStore { get; }

        public IModelMetadata Model { get; }

        public IExecutionManager ExecutionManager => this;
    }
}
