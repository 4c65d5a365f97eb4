// Stand-in for the Em2s platform's import of dimensions, units and standard quantities: a module names
// YAML files; an auto-configurator adds what they describe to the configuration (read with YamlDotNet).
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Application.Configurator;
using Microsoft.Extensions.DependencyInjection;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace Lordetro.Em2s.Application.Entities.Quantity
{
    /// <summary>The files the quantities are imported from.</summary>
    public partial class QuantitiesImportOptions
    {
        /// <summary>YAML list of dimensions, each with its units (Mnemonic, Name, Symbol, Scale, Offset, Default).</summary>
        public string DimensionsFilePath { get; set; }

        /// <summary>YAML list of standard quantities (Type, Name, Symbol, Unit: the mnemonic of the storage unit).</summary>
        public string QuantitiesFilePath { get; set; }
    }

    public static class QuantitiesImportRuntimeExtensions
    {
        /// <summary>Imports dimensions, units and standard quantities from YAML files when the configuration is auto-configured.</summary>
        public static void RegisterQuantitiesImport(this RuntimeInitializationContext context, Action<QuantitiesImportOptions> configure)
        {
            ValidationHelper.IsNotNull(context);
            var options = new QuantitiesImportOptions();
            configure?.Invoke(options);
            context.Services.AddSingleton(options);
            ConfiguratorServiceCollectionExtensions.GetOrAddOptions(context.Services).InsertAutoConfigurator(0, typeof(QuantitiesImportAutoConfigurator));
        }
    }

    /// <summary>Adds the dimensions, units and standard quantities of the import files that the configuration lacks
    /// (matched by mnemonic, and by type for standard quantities).</summary>
    public partial class QuantitiesImportAutoConfigurator : IConfigurationVersionAutoConfigurator
    {
        private readonly IReadOnlyList<QuantitiesImportOptions> options;

        public QuantitiesImportAutoConfigurator(IEnumerable<QuantitiesImportOptions> options)
        {
            this.options = options.ToList();
        }

        public void Configure(IAutoConfigurationVersionContext context)
        {
            ValidationHelper.IsNotNull(context);
            IDeserializer deserializer = new DeserializerBuilder()
                .WithNamingConvention(PascalCaseNamingConvention.Instance)
                .IgnoreUnmatchedProperties()
                .Build();
            foreach (QuantitiesImportOptions import in options)
            {
                if (!string.IsNullOrEmpty(import.DimensionsFilePath) && File.Exists(import.DimensionsFilePath))
                {
                    var dimensions = deserializer.Deserialize<List<DimensionRecord>>(File.ReadAllText(import.DimensionsFilePath)) ?? new List<DimensionRecord>();
                    ImportDimensions(context, dimensions);
                }
                if (!string.IsNullOrEmpty(import.QuantitiesFilePath) && File.Exists(import.QuantitiesFilePath))
                {
                    var quantities = deserializer.Deserialize<List<QuantityRecord>>(File.ReadAllText(import.QuantitiesFilePath)) ?? new List<QuantityRecord>();
                    ImportQuantities(context, quantities);
                }
            }
        }

        private static void ImportDimensions(IAutoConfigurationVersionContext context, IEnumerable<DimensionRecord> records)
        {
            foreach (DimensionRecord record in records.Where(r => !string.IsNullOrEmpty(r.Mnemonic)))
            {
                Dimension dimension = context.Entities.OfType<Dimension>().FirstOrDefault(d => d.Mnemonic == record.Mnemonic);
                if (dimension == null)
                {
                    dimension = new Dimension { Mnemonic = record.Mnemonic, Name = record.Name ?? record.Mnemonic, Description = record.Description };
                    context.AddEntity(dimension);
                }
                foreach (UnitRecord unitRecord in (record.Units ?? new List<UnitRecord>()).Where(u => !string.IsNullOrEmpty(u.Mnemonic)))
                {
                    if (context.Entities.OfType<FendaVia.Em2s.Unit>().Any(u => u.Mnemonic == unitRecord.Mnemonic))
                    {
                        continue;
                    }
                    var unit = new FendaVia.Em2s.Unit
                    {
                        Mnemonic = unitRecord.Mnemonic,
                        Name = unitRecord.Name ?? unitRecord.Mnemonic,
                        Symbol = unitRecord.Symbol,
                        Scale = unitRecord.Scale ?? 1.0,
                        Offset = unitRecord.Offset ?? 0.0,
                        DefaultUnit = unitRecord.Default,
                        Dimension = dimension,
                        Parent = dimension,
                    };
                    context.AddEntity(unit);
                }
            }
        }

        private static void ImportQuantities(IAutoConfigurationVersionContext context, IEnumerable<QuantityRecord> records)
        {
            foreach (QuantityRecord record in records.Where(r => !string.IsNullOrEmpty(r.Type)))
            {
                if (context.Entities.OfType<StandardQuantity>().Any(q => q.Type == record.Type))
                {
                    continue;
                }
                var quantity = new StandardQuantity
                {
                    Type = record.Type,
                    Mnemonic = record.Mnemonic ?? record.Type,
                    Name = record.Name ?? record.Type,
                    Symbol = record.Symbol,
                    Unit = context.Entities.OfType<FendaVia.Em2s.Unit>().FirstOrDefault(u => u.Mnemonic == record.Unit),
                };
                context.AddEntity(quantity);
            }
        }

        private sealed class DimensionRecord
        {
            public string Mnemonic { get; set; }

            public string Name { get; set; }

            public string Description { get; set; }

            public List<UnitRecord> Units { get; set; }
        }

        private sealed class UnitRecord
        {
            public string Mnemonic { get; set; }

            public string Name { get; set; }

            public string Symbol { get; set; }

            public double? Scale { get; set; }

            public double? Offset { get; set; }

            public bool Default { get; set; }
        }

        private sealed class QuantityRecord
        {
            public string Type { get; set; }

            public string Mnemonic { get; set; }

            public string Name { get; set; }

            public string Symbol { get; set; }

            public string Unit { get; set; }
        }
    }
}
