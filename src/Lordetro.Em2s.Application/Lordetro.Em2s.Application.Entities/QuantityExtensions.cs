/*
 * Converts values between a quantity's storage unit (Unit) and its display unit
 * (DisplayConfiguration.DisplayUnit). It also formats them as text with the configured decimal
 * places and unit symbol in the current UI culture. The public methods share GetFormattedValue for
 * the number and GetDisplayValue for the symbol. A quantity with ValueNames is shown by name
 * instead of being converted.
 */
using System.Threading;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Indicators;

namespace FendaVia.Em2s;

public static class QuantityExtensions
{
    private const int DefaultDecimalPlaces = 2;
    private const int PercentageRoundPrecisionForDatabase = 6;

    /// <summary>
    /// A null quantity or value is wrapped without formatting. For enumerated quantities the value
    /// is cast to byte and matched by name, so 3.0 matching a ValueName of 3 shows that name. With
    /// no match the number is printed without decimals, and digits and the display unit are not
    /// used.
    /// </summary>
    public static ClientFormattedDoubleValue ConvertAndFormatToDisplayUnit(this Quantity quantity, double? value, int digits = 10)
    {
        if (quantity == null || value == null)
        {
            return ClientFormattedDoubleValue.Create(value);
        }

        if (quantity.ValueNames.Count > 0)
        {
            // Traitement code liste de valeurs
            var valueName = quantity.ValueNames.FirstOrDefault(v => v.Value == (byte)value.Value);
            if (valueName is not null)
            {
                return new ClientFormattedDoubleValue(value, valueName.Name, valueName.Name);
            }
            else
            {
                var strValue = value.Value.ToString("0");
                return new ClientFormattedDoubleValue(value, strValue, strValue);
            }
        }

        var displayConfiguration = quantity.DisplayConfiguration;

        // Conversion
        var scaledValue = quantity.Unit.ConvertTo(displayConfiguration?.DisplayUnit, value.Value, digits);

        // Formatage
        var formattedValue = GetFormattedValue(quantity, scaledValue);

        // Ajout du symbole
        var displayValue = GetDisplayValue(formattedValue, displayConfiguration?.DisplayUnit?.Symbol);

        // Value is the converted number, not the input. FormattedValue lacks the symbol and
        // displayValue has it. For example, 12.345 with DecimalPlaces 1 and symbol kW gives "12.3"
        // and "12.3 kW" under an en-US UI culture.
        return new ClientFormattedDoubleValue(scaledValue, formattedValue, displayValue);
    }

    /// <summary>
    /// Without a display unit the value is returned unchanged. Otherwise it converts from the
    /// display unit to the storage unit, passing 6 as the digits argument; ScaleToDisplayUnit below
    /// does the reverse.
    /// </summary>
    public static double ScaleToStorageUnit(this Quantity quantity, double value)
    {
        return quantity?.DisplayConfiguration?.DisplayUnit == null ? value : quantity.DisplayConfiguration.DisplayUnit.ConvertTo(quantity.Unit, value, PercentageRoundPrecisionForDatabase);
    }

    public static double ScaleToDisplayUnit(this Quantity quantity, double value)
    {
        return quantity?.DisplayConfiguration?.DisplayUnit == null ? value : quantity.Unit.ConvertTo(quantity.DisplayConfiguration.DisplayUnit, value, PercentageRoundPrecisionForDatabase);
    }

    /// <summary>
    /// A null sample gives null, and a missing value gives a formatted-missing sample at the same
    /// time. Otherwise the sample keeps the converted value and the text without the symbol.
    /// </summary>
    public static FormattedDataSample<double> ScaleAndFormatToDisplayUnit(this Quantity quantity, DoubleNamedValue value)
    {
        if (value == null)
        {
            return null;
        }

        if (!value.Value.HasValue)
        {
            return FormattedDataSample<double>.CreateFormattedMissing(value.Time);
        }

        // Format
        var t = quantity.ConvertAndFormatToDisplayUnit(value.Value.Value);

        return new FormattedDataSample<double>(value.Time, t.Value.Value, t.FormattedValue);
    }

    /// <summary>
    /// The value is converted only when the quantity and its Unit exist. Without a quantity it is
    /// formatted with two decimals. The targetUnit symbol is appended, and the builder keeps the
    /// rest of the sample while swapping in the new value.
    /// </summary>
    public static FormattedDataSample<double> ConvertAndFormatToAnotherUnit(this Quantity quantity, DataSample<double> dataSample, Unit targetUnit)
    {
        if (dataSample == null)
        {
            return null;
        }

        if (dataSample.IsMissing)
        {
            return FormattedDataSample<double>.CreateFormattedMissing(dataSample.Time);
        }

        // Conversion from the storage unit to the target unit
        var value = quantity?.Unit == null ? dataSample.Value : quantity.Unit.ConvertTo(targetUnit, dataSample.Value);

        // Formatage et ajout du symbole
        var formattedValue = quantity == null ? value.ToString($"N{DefaultDecimalPlaces}", Thread.CurrentThread.CurrentUICulture) : GetFormattedValue(quantity, value);
        var displayValue = GetDisplayValue(formattedValue, targetUnit?.Symbol);

        return new FormattedDataSample<double>(new DataSampleBuilder<double>(dataSample).WithValue(value).Build(), formattedValue, displayValue);
    }

    /// <summary>
    /// With scale = display.Scale / unit.Scale and offset = display.Offset − scale × unit.Offset,
    /// the result is (dataScale × offset − offset + dataOffset) / scale. For example, scales 1 and
    /// 1, display offset 10, dataScale 2 and dataOffset 3 give (20 − 10 + 3) / 1 = 13. Display
    /// scale 1000 with zero offsets turns dataOffset 5 into 0.005.
    /// </summary>
    public static double ConvertCustomOffsetToStorageUnit(this Quantity quantity, double displayUnitDataOffset, double displayUnitDataScale)
    {
        if (quantity?.DisplayConfiguration?.DisplayUnit == null || quantity.Unit == null)
        {
            return displayUnitDataOffset;
        }

        var scale = quantity.DisplayConfiguration.DisplayUnit.Scale / quantity.Unit.Scale;
        var offset = quantity.DisplayConfiguration.DisplayUnit.Offset - scale * quantity.Unit.Offset;

        return (displayUnitDataScale * offset - offset + displayUnitDataOffset) / scale;
    }

    /// <summary>
    /// The N format uses group separators from the current UI culture rather than CurrentCulture,
    /// with two decimals when no display configuration sets DecimalPlaces.
    /// </summary>
    private static string GetFormattedValue(Quantity quantity, double scaledValue)
    {
        var decimalPlaces = quantity.DisplayConfiguration?.DecimalPlaces ?? DefaultDecimalPlaces;

        return scaledValue.ToString($"N{decimalPlaces}", Thread.CurrentThread.CurrentUICulture);
    }

    /// <summary>
    /// Appends the symbol after one space unless the symbol is null or whitespace.
    /// </summary>
    private static string GetDisplayValue(string formattedValue, string symbol)
    {
        return string.IsNullOrWhiteSpace(symbol) ? formattedValue : $"{formattedValue} {symbol}";
    }
}
