// Stand-in for the Em2s platform's entity metadata attributes: which data members the configuration
// and the execution persist, and validation attributes.
using System.ComponentModel.DataAnnotations;

namespace FendaVia.Em2s.Configuration
{
    /// <summary>Marks a data member that the configuration stores (and versions, unless IsVersioned is false).</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public sealed class ConfigurationPersistableAttribute : Attribute
    {
        public bool IsVersioned { get; set; } = true;
    }
}

namespace FendaVia.Em2s.Execution
{
    /// <summary>Marks a data member that the execution application stores.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public sealed class ExecutionPersistableAttribute : Attribute
    {
    }
}

namespace FendaVia.Em2s
{
    /// <summary>Excludes a member from the generated client entities.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class, Inherited = true)]
    public sealed class IgnoreEntityGeneratorAttribute : Attribute
    {
    }

    /// <summary>Requires a time span to be positive (or zero when AllowZero).</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public sealed class PositiveTimeSpanAttribute : ValidationAttribute
    {
        public bool AllowZero { get; set; } = true;

        public override bool IsValid(object value)
        {
            if (value is not TimeSpan timeSpan)
            {
                return true;
            }
            return AllowZero ? timeSpan >= TimeSpan.Zero : timeSpan > TimeSpan.Zero;
        }
    }
}

namespace FendaVia.Em2s.Configuration
{
    /// <summary>Marks a type the configurator must not offer to create (kept only for existing configurations).</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ClientInstantiationDisabledAttribute : Attribute
    {
    }
}
