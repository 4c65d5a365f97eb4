/*
 * Carries one rain event and converts it to and from its stored form. The constructor taking a
 * RainEventDatabase turns minute counts into TimeSpans and parses three XML strings into
 * ReturnPeriod, Accumulations and Types. The internal Serialize methods write those same three
 * back as XML, using the element and attribute names the Deserialize methods read. The date
 * setters run checks on each assignment, but the database constructor writes the backing fields
 * directly. Blank stored strings leave the defaults set by the parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Linq;
using FendaVia.Em2s;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.SpecializedRepositories
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public class RainEvent
    {
        #region Constructor

        public RainEvent()
        {
            // These defaults keep ReturnPeriod and both lists non-null, so the Serialize methods
            // can run on a new event; the database constructor chains here for the same reason.
            Accumulations = new();
            ReturnPeriod = new();
            Types = new List<RainType>();
        }

        public RainEvent(RainEventDatabase rainEvent) : this()
        {
            Id = rainEvent.Id;
            EntityId = rainEvent.EntityId;
            // This assigns the backing fields rather than the properties, so stored times skip the
            // setter checks. The kind is re-tagged as UTC without shifting the clock.
            startTime = DateTime.SpecifyKind(rainEvent.StartTime, DateTimeKind.Utc);
            endTime = DateTimeHelper.SpecifyKind(rainEvent.EndTime, DateTimeKind.Utc);
            if (rainEvent.Duration.HasValue)
            {
                // Durations are stored as minutes, so 90 becomes 1 h 30 min; a null column leaves
                // Duration null.
                Duration = TimeSpan.FromMinutes(rainEvent.Duration.Value);
            }
            if (rainEvent.DryPeriod.HasValue)
            {
                DryPeriod = TimeSpan.FromMinutes(rainEvent.DryPeriod.Value);
            }
            Accumulation = rainEvent.Accumulation;
            Intensity = rainEvent.Intensity;
            if (!string.IsNullOrWhiteSpace(rainEvent.ReturnPeriod))
            {
                // The ReturnPeriod column holds a single ReturnPeriod root element, while
                // Qualification holds an Accumulations list. Blank columns keep the defaults.
                ReturnPeriod = DeserializePeriod(rainEvent.ReturnPeriod);
            }
            VariationCoefficient = rainEvent.VariationCoefficient;
            if (!string.IsNullOrWhiteSpace(rainEvent.Qualification))
            {
                Accumulations = DeserializeConfiguration(rainEvent.Qualification);
            }
            if(!string.IsNullOrWhiteSpace(rainEvent.Types))
            {
                Types = DeserializeRainTypes(rainEvent.Types);
            }
        }

        #endregion Constructor

        #region Readable and Writary Properties

        public long Id { get; set; }

        public Guid EntityId { get; set; }

        DateTime startTime;
        public DateTime StartTime 
        {
            get => startTime; 
            set 
            {
                value.HasNoMillisecond();
                value.IsUtcDateTime();
                startTime = value;
            }
        }

        DateTime? endTime;
        public DateTime? EndTime 
        {
            get => endTime;
            set 
            {
                value.HasNoMillisecond();
                value.IsUtcDateTime();
                endTime = value;
            }
        }

        /// <summary>
        /// Retourne la date de fin du d'événement plus la période sèche.
        /// </summary>
        public DateTime? EndTimeWithDryPeriod => endTime?.Add(DryPeriod ?? TimeSpan.Zero);

        public TimeSpan? Duration { get; set; }

        public TimeSpan? DryPeriod { get; set; }

        public double? Accumulation { get; set; }

        public double? Intensity { get; set; }

        public ReturnPeriod ReturnPeriod { get; set; }

        public List<RainType> Types { get; set; }

        public double? VariationCoefficient { get; set; }

        public List<ReturnPeriod> Accumulations { get; set; }

        #endregion Readable and Writary Properties

        #region Methods

        /// <summary>
        /// Sérialise les qualifications.
        /// </summary>
        internal string SerializeAccumulations()
        {
            // Each accumulation becomes an Accumulation element with Step, Value and Label
            // attributes, the layout DeserializeConfiguration reads back. An empty list gives a
            // root with no children.
            var root = new XElement("Accumulations");
            foreach (var a in Accumulations)
            {
                var element = new XElement("Accumulation");
                root.Add(element);
                element.AddAttribute("Step", a.AccumulationPeriod);
                element.AddAttribute("Value", a.Accumulation);
                element.AddAttribute("Label", a.Label);
            }
            var document = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root);
            // DisableFormatting writes the whole document on one line with no indentation.
            return document.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Sérialise la qualification principale.
        /// </summary>
        internal string SerializeReturnPeriod()
        {
            // The period is written as the root element itself, which is what
            // DeserializePeriod(string) looks for.
            var root = new XElement("ReturnPeriod");
            root.AddAttribute("Step", ReturnPeriod.AccumulationPeriod);
            root.AddAttribute("Value", ReturnPeriod.Accumulation);
            root.AddAttribute("Label", ReturnPeriod.Label);
            var document = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root);
            return document.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Deserializes a rain event accumulation and qualifications alert trigger thresholds.
        /// </summary>
        /// <param name="serializedConfiguration">Configuration of the rain event.</param>
        /// <returns>A collection of <see cref="ReturnPeriod"/> object containing the configuration.</returns>
        internal List<ReturnPeriod> DeserializeConfiguration(string serializedConfiguration)
        {
           List<ReturnPeriod> returnPeriods = new List<ReturnPeriod>();
            if (!string.IsNullOrWhiteSpace(serializedConfiguration))
            {
                // A root other than Accumulations makes Element return null, so the next call
                // throws. A document with no Accumulation children yields an empty list.
                var document = XDocument.Parse(serializedConfiguration);
                var elements = document.Element("Accumulations").Elements("Accumulation");
                foreach (var element in elements)
                {
                    var returnPeriod = DeserializePeriod(element);
                    returnPeriods.Add(returnPeriod);
                }
            }
            return returnPeriods;
        }

        /// <summary>
        /// Deserializes a rain event return period accumulation and qualifications alert trigger thresholds.
        /// </summary>
        /// <returns>A <see cref="ReturnPeriod"/> object containing the return period of the rain event.</returns>
        internal ReturnPeriod DeserializePeriod( string serializedConfiguration)
        {
            var document = XDocument.Parse(serializedConfiguration);
            var element = document.Element("ReturnPeriod");
            return DeserializePeriod(element);
        }

        internal ReturnPeriod DeserializePeriod(XElement element)
        {
            // Step is always read. Value and Label are copied only when a Value attribute exists;
            // otherwise they keep whatever a new ReturnPeriod holds. For example, an element with
            // Step but no Value gives a period with only AccumulationPeriod set.
            var period = new ReturnPeriod()
            {
                AccumulationPeriod = element.GetTimeSpanAttribute("Step")
            };
            double? accumulation = null;
            if (element.GetDoubleAttribute("Value") != null)
            {
                accumulation = element.GetDoubleAttribute("Value");
                period.Accumulation = (double)accumulation;
                period.Label = element.GetStringAttribute("Label");
                
            }
            return period;
        }

        internal string SerializeRainType()
        {
            // Mirrors DeserializeRainTypes: each RainType element carries Name, Ratio and TypeName
            // attributes.
            var root = new XElement("RainTypes");
            foreach (var a in Types)
            {
                var element = new XElement("RainType");
                root.Add(element);
                element.AddAttribute("Name", a.Name);
                element.AddAttribute("Ratio", a.Ratio);
                element.AddAttribute("TypeName", a.TypeName);
             
            }
            var document = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root);
            return document.ToString(SaveOptions.DisableFormatting);
        }

        internal List<RainType> DeserializeRainTypes(string serializedConfiguration)
        {
            var rainTypes = new List<RainType>();

            if (!string.IsNullOrWhiteSpace(serializedConfiguration))
            {
                var document = XDocument.Parse(serializedConfiguration);
                var elements = document.Element("RainTypes").Elements("RainType");

                foreach (var element in elements)
                {
                    var name = element.GetStringAttribute("Name");
                    // Ratio is required: a missing attribute gives a null, and .Value on it throws
                    // InvalidOperationException. TypeName is read as a PCAGroupType enum value.
                    var ratio = element.GetDoubleAttribute("Ratio").Value;
                    var typeName = element.GetEnumValue<PCAGroupType>("TypeName");
                    var rainType = new RainType(name,ratio,typeName);

                    rainTypes.Add(rainType);
                }
            }
            return rainTypes;

        }



        #endregion
    }
}
