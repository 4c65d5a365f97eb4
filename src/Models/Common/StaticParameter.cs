/*
 * Holds a named parameter whose value is kept as a string and checked against a type tag.
 * IsWellTyped tries to parse Value for the Bool, Number, Period and Date types. Validate turns a
 * failed parse into an error on the validation context instead of throwing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Object representing a static parameter
    /// </summary>
    [DataContract(Namespace = Namespaces.Influx)]
    [LocalizableDisplayName(typeof(EntitiesResources), "StaticParameter")]
    public class StaticParameter : IContextualValidatableObject
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public StaticParameter(string name, StaticParameterType type, string value)
        {
            Name = name;
            Type = type;
            Value = value;
            // DefaultValue keeps the constructor's value; later assignments to Value leave it
            // unchanged.
            DefaultValue = value;
        }

        /// <summary>
        /// Name
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Parameter type
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [JsonConverter(typeof(StringEnumConverter))]
        [LocalizableDisplayName(typeof(EntitiesResources), "Type")]
        public StaticParameterType Type { get; set; }

        /// <summary>
        /// Value, formatted based on <see cref="Type"/>
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Value")]
        public string Value { get; set; }

        /// <summary>
        /// Default value
        /// </summary>
        [ConfigurationPersistable]
        public string DefaultValue { get; set; }

        /// <summary>
        /// It must be formatted according to the type. Ex: 100.0, 3.0:45:00
        /// </summary>
        public bool IsWellTyped()
        {
            switch (Type)
            {
                case StaticParameterType.Bool:
                    bool boolValue;
                    // bool.TryParse accepts "true" or "False" in any case, but not "1" or "0".
                    return bool.TryParse(Value, out boolValue);
                case StaticParameterType.Number:
                    double doubleValue;
                    // Commas become dots before parsing with the invariant culture, so "100,5" is
                    // read as 100.5.
                    return double.TryParse(
                            Value.Replace(',', '.'), 
                            NumberStyles.Any, 
                            CultureInfo.InvariantCulture, 
                            out doubleValue);
                case StaticParameterType.Period:
                    TimeSpan timeSpanValue;
                    // Uses the current culture; "3.0:45:00" parses as 3 days and 45 minutes.
                    return TimeSpan.TryParse(Value, out timeSpanValue);
                case StaticParameterType.Date:
                    DateTime dateValue;
                    // Dates are parsed with the invariant culture, so the accepted formats do not
                    // depend on the machine's settings.
                    return DateTime.TryParse(
                            Value, 
                            CultureInfo.InvariantCulture, 
                            DateTimeStyles.None,
                            out dateValue);
            }

            // Any other type is accepted without checking its value.
            return true;
        }

        /// <summary>
        /// <see cref="IContextualValidatableObject"/>
        /// </summary>
        public void Validate(IObjectValidationContext context)
        {
            // Only the value's format against Type is checked here; Name and the other fields are
            // not.
            if (!IsWellTyped())
            {
                // The message is filled with the parameter's Name and Type; nothing is thrown, the
                // error is only recorded on the context.
                context.AddError(
                    new ObjectValidationError(
                        ObjectValidationErrorType.Error,
                        string.Format(
                            CultureInfo.CurrentCulture, 
                            EntitiesResources.ErrorWronglyTypedParameter,
                            Name,
                            Type)));
            }
        }
    }
}
