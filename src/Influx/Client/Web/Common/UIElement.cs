/*
 * Base of all UI elements. It records the runtime class name as Type for serialization, carries a
 * data source, and resolves Name from a localizable string when one is set.
 */
namespace FendaVia.Influx.Client
{
    using FendaVia.Em2s;
    using Lordetro.Em2s.Application.TimeSeries;
    using System;
    using System.Runtime.Serialization;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Points the data contract serializer at the KnownTypes getter, which lists the subtypes of
    /// DataSource and UIElement.
    /// </summary>
    [KnownType("get_KnownTypes")]
    public abstract class UIElement
    {
        private static Type[] knownTypes;

        protected UIElement()
        {
            // GetType returns the concrete subclass, so a Chart instance gets the Type "Chart",
            // which UIElementJsonConverter checks.
            Type = GetType().Name;
        }

        public static Type[] KnownTypes
        {
            get
            {
                // Computed on first access and reused afterwards.
                if (knownTypes == null)
                {
                    knownTypes = TypeLoaderHelper.GetKnownTypes(typeof(Lordetro.Em2s.Application.TimeSeries.DataSource), typeof(UIElement));
                }

                return knownTypes;
            }
        }

        public Lordetro.Em2s.Application.TimeSeries.DataSource DataSource { get; set; }

        private string name;
        public string Name
        {
            get
            {
                // LocalizableName takes precedence over the stored name, and the setter only
                // changes the fallback.
                if (LocalizableName != null)
                {
                    return LocalizableName.Value;
                }

                return this.name;
            }

            set
            {
                this.name = value;
            }
        }

        [JsonIgnore]
        public LocalizableString LocalizableName { get; set; }

        public string Type { get; }
    }
}
