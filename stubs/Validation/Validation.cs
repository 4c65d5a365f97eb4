// Stand-in for the Em2s platform's object validation: contexts that collect the errors an object
// reports about itself, and the error types.
using System.Linq.Expressions;
using System.Reflection;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s
{
    public enum ObjectValidationErrorType
    {
        Undefined,
        Unspecified,
        Error,
        Warning,
        Info,
        General,
        Local,
        Configuration,
        ConsistencyProblem,
        ApplicationError,
        BlockingError,
        InvalidConfigurationInformationError,
        InvalidFormat,
        InvalidInput,
        InvalidValue,
        ObjectError,
        ObjectModelError,
        PropertyValueNull,
        TimeSeriesError,
        ValidationCriticalError,
        ValidationCustomError,
    }

    public enum ObjectValidationErrorCode
    {
        None,
        InvalidConfiguration,
    }

    /// <summary>An error (or warning) that validation found on an object.</summary>
    public partial class ObjectValidationError
    {
        public ObjectValidationError()
            : this(ObjectValidationErrorType.Error, null)
        {
        }

        public ObjectValidationError(ObjectValidationErrorType type, string message)
        {
            Type = type;
            Message = message;
        }

        /// <param name="entity">The object the error is about.</param>
        public ObjectValidationError(ObjectValidationErrorType type, string message, object entity)
            : this(type, message)
        {
            Entity = entity;
        }

        public ObjectValidationError(ObjectValidationErrorType type, ObjectValidationErrorCode code, string message)
            : this(type, message)
        {
            Code = code;
        }

        public ObjectValidationErrorType Type { get; set; }

        public ObjectValidationErrorCode Code { get; set; }

        public string Message { get; set; }

        /// <summary>The object the error is about (set by the context that collected it).</summary>
        public object Entity { get; set; }

        public Guid? EntityId => (Entity as IEntityBase)?.Id;

        public bool IsWarning => Type == ObjectValidationErrorType.Warning || Type == ObjectValidationErrorType.Info;

        public override string ToString() => $"{Type}: {Message}";
    }

    /// <summary>An error about one property of an object.</summary>
    public partial class PropertyObjectValidationError : ObjectValidationError
    {
        public PropertyObjectValidationError(ObjectValidationErrorType type, string message, string propertyName)
            : base(type, message)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }

    /// <summary>Collects the validation errors of one object.</summary>
    public partial interface IObjectValidationContext
    {
        /// <summary>The object being validated.</summary>
        object Entity { get; }

        IServiceProvider ServiceProvider { get; }

        IReadOnlyList<ObjectValidationError> Errors { get; }

        void AddError(ObjectValidationError error);

        void AddError(string message);

        void AddWarning(string message);

        void AddPropertyError(PropertyInfo property, string message);

        void AddPropertyError<T>(Expression<Func<T>> property, string message);

        /// <summary>Adds a warning on the property; the message's placeholder is filled with the property's display name.</summary>
        void AddPropertyWarning<T>(Expression<Func<T>> property, string message, string propertyDisplayName);

        /// <summary>Adds an error saying the property must be set.</summary>
        void AddRequiredPropertyError<T>(Expression<Func<T>> property);
    }

    /// <summary>Collects the validation errors of one object within a whole configuration version.</summary>
    public partial interface IConfigurationVersionObjectValidationContext
    {
        /// <summary>The entities of the configuration version.</summary>
        FendaVia.Em2s.Configuration.VersionEntityStore EntityStore { get; }

        IServiceProvider ServiceProvider { get; }

        IReadOnlyList<ObjectValidationError> Errors { get; }

        void AddError(ObjectValidationError error);

        void AddError(string message);

        void AddWarning(string message);

        void AddPropertyError(PropertyInfo property, string message);

        void AddPropertyError<T>(Expression<Func<T>> property, string message);

        /// <summary>Adds an error saying the property must be set.</summary>
        void AddRequiredPropertyError<T>(Expression<Func<T>> property);
    }

    /// <summary>An object that validates itself.</summary>
    public partial interface IContextualValidatableObject
    {
        void Validate(IObjectValidationContext context);
    }

    /// <summary>An object that validates itself against the whole configuration version.</summary>
    public partial interface IConfigurationVersionValidatableObject
    {
        void Validate(IConfigurationVersionObjectValidationContext context);
    }

}

namespace FendaVia.Em2s.Validation
{
    using System.Linq.Expressions;
    using System.Reflection;
    using FendaVia.Em2s.Execution;

    /// <summary>The validation context of one object.</summary>
    public partial class ObjectValidationContext : IObjectValidationContext, IConfigurationVersionObjectValidationContext
    {
        private readonly List<ObjectValidationError> errors = new List<ObjectValidationError>();

        public ObjectValidationContext(object entity, FendaVia.Em2s.Configuration.VersionEntityStore entityStore = null, IServiceProvider serviceProvider = null)
        {
            Entity = entity;
            EntityStore = entityStore ?? new FendaVia.Em2s.Configuration.VersionEntityStore(null);
            ServiceProvider = serviceProvider;
        }

        public object Entity { get; }

        public FendaVia.Em2s.Configuration.VersionEntityStore EntityStore { get; }

        public IServiceProvider ServiceProvider { get; }

        public IReadOnlyList<ObjectValidationError> Errors => errors;

        public bool HasErrors => errors.Any(e => !e.IsWarning);

        public void AddError(ObjectValidationError error)
        {
            ValidationHelper.IsNotNull(error);
            error.Entity ??= Entity;
            errors.Add(error);
        }

        public void AddError(string message) => AddError(new ObjectValidationError(ObjectValidationErrorType.Error, message));

        public void AddWarning(string message) => AddError(new ObjectValidationError(ObjectValidationErrorType.Warning, message));

        public void AddPropertyError(PropertyInfo property, string message)
            => AddError(new PropertyObjectValidationError(ObjectValidationErrorType.Error, message, property?.Name));

        public void AddPropertyError<T>(Expression<Func<T>> property, string message)
            => AddError(new PropertyObjectValidationError(ObjectValidationErrorType.Error, message, GetMemberName(property)));

        public void AddPropertyWarning<T>(Expression<Func<T>> property, string message, string propertyDisplayName)
            => AddError(new PropertyObjectValidationError(ObjectValidationErrorType.Warning,
                string.Format(System.Globalization.CultureInfo.CurrentCulture, message ?? string.Empty, propertyDisplayName), propertyDisplayName ?? GetMemberName(property)));

        public void AddRequiredPropertyError<T>(Expression<Func<T>> property)
        {
            string name = GetMemberName(property);
            AddError(new PropertyObjectValidationError(ObjectValidationErrorType.PropertyValueNull, $"{name ?? "The property"} is required.", name));
        }

        private static string GetMemberName(LambdaExpression expression)
        {
            Expression body = expression?.Body;
            if (body is UnaryExpression unary)
            {
                body = unary.Operand;
            }
            return (body as MemberExpression)?.Member.Name;
        }
    }
}
