// Stand-in for more of the Em2s platform's entity model: time zones, simple validatable objects, sort
// order and the interface data contract attribute.
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s
{
    /// <summary>A time zone of the configuration (e.g. the one data files are written in).</summary>
    [DataContract(Namespace = Em2sDataContract.Namespace)]
    public partial class SystemTimeZone : EntityBase
    {
        private SystemTimeZone()
        {
        }

        public SystemTimeZone(string timeZoneId)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(timeZoneId);
            TimeZoneId = timeZoneId;
            Name = timeZoneId;
        }

        /// <summary>The system identifier of the time zone (e.g. "Europe/Paris", "UTC").</summary>
        [DataMember]
        [ConfigurationPersistable]
        public string TimeZoneId { get; set; }

        public TimeZoneInfo TimeZoneInfo => string.IsNullOrEmpty(TimeZoneId) ? TimeZoneInfo.Utc : TimeZoneInfo.FindSystemTimeZoneById(TimeZoneId);

        /// <summary>Converts a time of this zone to UTC; null when the time does not exist in this zone
        /// (skipped by a daylight saving change).</summary>
        public DateTime? ConvertTimeToUtc(DateTime time)
        {
            if (time.Kind == DateTimeKind.Utc)
            {
                return time;
            }
            var local = DateTime.SpecifyKind(time, DateTimeKind.Unspecified);
            var zone = TimeZoneInfo;
            if (zone.IsInvalidTime(local))
            {
                return null;
            }
            return TimeZoneInfo.ConvertTimeToUtc(local, zone);
        }

        /// <summary>Converts a UTC time to this zone.</summary>
        public DateTime ConvertTimeFromUtc(DateTime utcTime) => TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utcTime, DateTimeKind.Utc), TimeZoneInfo);
    }

    /// <summary>An object that validates itself and returns its errors.</summary>
    public partial interface IValidatableObject
    {
        IEnumerable<ObjectValidationError> Validate();
    }

    /// <summary>An object that validates itself against the entities of the configuration version.</summary>
    public partial interface IVersionContextValidatableObject
    {
        IEnumerable<ObjectValidationError> ValidateVersionContext(ReadOnlyCollection<IEntityBase> entities);
    }

    public enum SortOrder
    {
        Ascending,
        Descending,
    }

    /// <summary>Gives the data contract name and namespace of the types implementing an interface.</summary>
    [AttributeUsage(AttributeTargets.Interface, Inherited = false)]
    public sealed class InterfaceDataContractAttribute : Attribute
    {
        public string Name { get; set; }

        public string Namespace { get; set; }
    }
}

namespace FendaVia.Em2s
{
    /// <summary>A value (e.g. of an enumeration-like type) with the text shown for it.</summary>
    [DataContract(Namespace = Em2sDataContract.Namespace)]
    public partial class ObjectValueDescription
    {
        public ObjectValueDescription(int value, string description)
        {
            Value = value;
            Description = description;
        }

        [DataMember]
        public int Value { get; set; }

        [DataMember]
        public string Description { get; set; }

        public override string ToString() => $"{Value}: {Description}";
    }
}

namespace FendaVia.Em2s
{
    /// <summary>A media type ("type/subtype", e.g. "text/csv").</summary>
    public sealed partial class MimeType : IEquatable<MimeType>
    {
        public MimeType(string type, string subType)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(type);
            ValidationHelper.IsNotNullOrWhiteSpace(subType);
            Type = type;
            SubType = subType;
        }

        public string Type { get; }

        public string SubType { get; }

        public string FullName => $"{Type}/{SubType}";

        public bool Equals(MimeType other) => other is not null && string.Equals(FullName, other.FullName, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object obj) => Equals(obj as MimeType);

        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(FullName);

        public override string ToString() => FullName;
    }
}
