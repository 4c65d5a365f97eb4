// Stand-in for the Em2s platform's physical quantities and units of measure (configuration entities).
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s
{
    /// <summary>A unit of measure: value in the dimension's base unit = value * Scale + Offset.</summary>
    public partial interface IUnit
    {
        double Scale { get; }

        double Offset { get; }

        double ConvertTo(double value, IUnit destination);
    }

    /// <summary>A physical dimension (length, flow, ...), shared by compatible units.</summary>
    [DataContract(Namespace = Em2sDataContract.Namespace)]
    public partial class Dimension : EntityBase
    {
    }

    [DataContract(Namespace = Em2sDataContract.Namespace)]
    public partial class Unit : EntityBase, IUnit
    {
        [DataMember(Name = "Dimension")]
        [ConfigurationPersistable]
        private EntityReference<Dimension> dimensionReference = new EntityReference<Dimension>();

        [DataMember]
        [ConfigurationPersistable]
        public string Symbol { get; set; }

        /// <summary>True for the unit values of the dimension are shown in by default.</summary>
        [DataMember]
        [ConfigurationPersistable]
        public bool DefaultUnit { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        public double Scale { get; set; } = 1.0;

        [DataMember]
        [ConfigurationPersistable]
        public double Offset { get; set; }

        public Dimension Dimension
        {
            get => dimensionReference.Instance;
            set => dimensionReference.Instance = value;
        }

        public double ConvertTo(double value, IUnit destination)
        {
            if (destination == null || ReferenceEquals(destination, this))
            {
                return value;
            }
            double baseValue = value * Scale + Offset;
            return (baseValue - destination.Offset) / destination.Scale;
        }
    }

    /// <summary>How a quantity is shown to users.</summary>
    [DataContract(Namespace = Em2sDataContract.Namespace)]
    public partial class QuantityDisplayConfiguration
    {
        /// <summary>The number of decimals shown (null: the default).</summary>
        [DataMember(EmitDefaultValue = false)]
        public int? DecimalPlaces { get; set; }

        [DataMember(Name = "DisplayUnit")]
        private EntityReference<Unit> displayUnitReference = new EntityReference<Unit>();

        public Unit DisplayUnit
        {
            get => displayUnitReference.Instance;
            set => displayUnitReference.Instance = value;
        }
    }

    /// <summary>A name given to one value of a quantity (e.g. 0 = closed, 1 = open).</summary>
    [DataContract(Namespace = Em2sDataContract.Namespace)]
    public partial class ValueName
    {
        public ValueName(byte value, string name)
        {
            Value = value;
            Name = name;
        }

        [DataMember]
        public byte Value { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    /// <summary>A physical quantity, stored in a unit.</summary>
    [DataContract(Namespace = Em2sDataContract.Namespace)]
    public partial class Quantity : EntityBase
    {
        [DataMember(Name = "Unit")]
        [ConfigurationPersistable]
        private EntityReference<Unit> unitReference = new EntityReference<Unit>();

        [DataMember(Name = "ValueNames")]
        private Collection<ValueName> valueNames;

        [DataMember]
        [ConfigurationPersistable]
        public QuantityDisplayConfiguration DisplayConfiguration { get; set; } = new QuantityDisplayConfiguration();

        public Unit Unit
        {
            get => unitReference.Instance;
            set => unitReference.Instance = value;
        }

        /// <summary>The symbol of the quantity (e.g. "Q" for a flow).</summary>
        [DataMember(EmitDefaultValue = false)]
        [ConfigurationPersistable]
        public string Symbol { get; set; }

        public Collection<ValueName> ValueNames => valueNames ??= new Collection<ValueName>();

        /// <summary>The symbol users see: that of the display unit, else of the storage unit.</summary>
        public string DisplayedSymbol => DisplayConfiguration?.DisplayUnit?.Symbol ?? Unit?.Symbol;
    }

    /// <summary>A quantity the platform knows by a standard type name (flow, level, precipitation...).</summary>
    [DataContract(Namespace = Em2sDataContract.Namespace)]
    public partial class StandardQuantity : Quantity
    {
        [DataMember]
        [ConfigurationPersistable]
        public string Type { get; set; }
    }
}

namespace FendaVia.Em2s
{
    public static partial class QuantityUnitExtensions
    {
        /// <summary>True when the quantity is stored in metres above the NGF datum (its unit's mnemonic or symbol names NGF).</summary>
        public static bool IsInMeterNgf(this Quantity quantity)
        {
            Unit unit = quantity?.Unit;
            if (unit == null)
            {
                return false;
            }
            return new[] { unit.Mnemonic, unit.Symbol, unit.Name }
                .Any(text => text != null && text.Contains("NGF", StringComparison.OrdinalIgnoreCase));
        }
    }
}
