// Stand-in for the Em2s platform's whole-version validation (validators run on a configuration version)

using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Configuration
{
    /// <summary>The context a configuration version validator runs in.</summary>
    public partial interface IConfigurationVersionValidationContext
    {
        VersionEntityStore EntityStore { get; }

        IServiceProvider ServiceProvider { get; }

        IReadOnlyList<ObjectValidationError> Errors { get; }

        void AddError(ObjectValidationError error);

        void AddError(string message);

        void AddWarning(string message);
    }

    /// <summary>Validates a whole configuration version.</summary>
    public partial interface IConfigurationVersionValidator
    {
        void Validate(IConfigurationVersionValidationContext context);
    }

    public partial class ConfigurationVersionValidationContext : IConfigurationVersionValidationContext
    {
        private readonly List<ObjectValidationError> errors = new List<ObjectValidationError>();

        public ConfigurationVersionValidationContext(VersionEntityStore entityStore, IServiceProvider serviceProvider)
        {
            EntityStore = entityStore;
            ServiceProvider = serviceProvider;
        }

        public VersionEntityStore EntityStore { get; }

        public IServiceProvider ServiceProvider { get; }

        public IReadOnlyList<ObjectValidationError> Errors => errors;

        public void AddError(ObjectValidationError error)
        {
            ValidationHelper.IsNotNull(error);
            errors.Add(error);
        }

        public void AddError(string message) => AddError(new ObjectValidationError(ObjectValidationErrorType.Error, message));

        public void AddWarning(string message) => AddError(new ObjectValidationError(ObjectValidationErrorType.Warning, message));
    }

    /// <summary>An object of the configuration that has versions.</summary>
    public partial interface IVersionableObject
    {
    }

    /// <summary>Restricts the values of a time series to the members of an enumeration (list of values).</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public sealed class ListOfValueQuantityAttribute : Attribute
    {
        public ListOfValueQuantityAttribute(Type enumType)
        {
            EnumType = enumType;
        }

        public Type EnumType { get; }

        /// <summary>The value names of the enumeration members.</summary>
        public IReadOnlyList<ValueName> GetValueNames()
        {
            return Enum.GetValues(EnumType).Cast<object>()
                .Select(v => new ValueName(Convert.ToByte(v, System.Globalization.CultureInfo.InvariantCulture), v.ToString()))
                .ToList();
        }
    }
}
