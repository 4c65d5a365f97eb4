/*
 * Defines a numeric threshold made of a reference value, a tolerance and a comparison type,
 * together with a static helper that evaluates it and renders it as text. Evaluation moves the
 * reference by the tolerance according to the comparison. Greater comparisons raise the bound by
 * the tolerance, less comparisons lower it, and Equals and Different use the band from reference
 * minus tolerance to reference plus tolerance. The text form pairs the operator symbol with a
 * tolerance sign that points the same way.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities.Validators
{
    [DataContract(Namespace = InfluxNamespaces.Influx)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.NumericCondition))]
    public class NumericCondition
    {
        #region Properties & fields

        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Value))]
        [Required]
        public double Value { get; set; }

        /// <summary>
        /// Depending on Condition, the tolerance is added to or subtracted from Value. A negative
        /// tolerance is accepted here; it makes the Equals band empty and makes Different true for
        /// any number.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Tolerance))]
        [Required]
        public double Tolerance { get; set; }

        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Condition))]
        public NumericConditionType Condition { get; set; }

        [ConfigurationPersistable]       
        public string Identifier { get; set; }

        #endregion
    }

    public static class NumericConditionChecker
    {
        #region Methods

        /// <summary>
        /// Delegates to the private comparison, with the configured Value as the reference and the
        /// passed sample value as the compared side.
        /// </summary>
        public static bool CheckCondition(NumericCondition condition, double value)
        {
            return CheckCondition(condition.Condition, condition.Value, value, condition.Tolerance);
        }

        /// <summary>
        /// Maps each comparison type to its operator symbol. An enum value not listed here throws
        /// NotImplementedException.
        /// </summary>
        public static string ToUIString(this NumericConditionType condition)
        {
            switch (condition)
            {
                case NumericConditionType.Different:
                    {
                        return "!=";
                    }
                case NumericConditionType.Equals:
                    {
                        return "=";
                    }
                case NumericConditionType.Inferior:
                    {
                        return "<";
                    }
                case NumericConditionType.Superior:
                    {
                        return ">";
                    }
                case NumericConditionType.InferiorOrEqual:
                    {
                        return "<=";
                    }
                case NumericConditionType.SuperiorOrEqual:
                    {
                        return ">=";
                    }
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The text is the operator, value, tolerance sign and tolerance, so Inferior 5 with
        /// tolerance 0.5 gives "&lt; 5 - 0.5". A null condition gives an empty string.
        /// </summary>
        public static string ToUIString(this NumericCondition numericCondition)
        {
            if (numericCondition == null)
            {
                return string.Empty;
            }

            var toleranceSign = GetToleranceUISign(numericCondition);

            return $"{numericCondition.Condition.ToUIString()} {numericCondition.Value} {toleranceSign} {numericCondition.Tolerance}";
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The sign shows which way the tolerance moves the bound: "+" for greater comparisons, "-"
        /// for less comparisons, and "+-" for Equals, Different and any other value.
        /// </summary>
        private static string GetToleranceUISign(NumericCondition numericCondition)
        {
            switch (numericCondition.Condition)
            {
                case NumericConditionType.Superior:
                case NumericConditionType.SuperiorOrEqual:
                    {
                        return "+";
                    }
                case NumericConditionType.Inferior:
                case NumericConditionType.InferiorOrEqual:
                    {
                        return "-";
                    }
                default:
                    {
                        return "+-";
                    }
            }

        }

        /// <summary>
        /// Equals with reference 10 and tolerance 0.5 accepts 9.5 through 10.5 inclusive. Different
        /// is its exact complement, so 10.5 is Equal and not Different. A NaN compared value fails
        /// both, because every comparison with NaN is false.
        /// </summary>
        private static bool CheckCondition(NumericConditionType condition, double referenceValue, double comparedValue, double tolerance)
        {
            switch (condition)
            {
                case NumericConditionType.Different:
                    {
                        return comparedValue < referenceValue - tolerance || comparedValue > referenceValue + tolerance;
                    }
                case NumericConditionType.Equals:
                    {
                        return comparedValue >= referenceValue - tolerance && comparedValue <= referenceValue + tolerance;
                    }
                case NumericConditionType.Inferior:
                    {
                        return IsInferior(referenceValue, comparedValue, tolerance);
                    }
                case NumericConditionType.Superior:
                    {
                        return IsSuperior(referenceValue, comparedValue, tolerance);
                    }
                case NumericConditionType.InferiorOrEqual:
                    {
                        return IsInferiorOrEqual(referenceValue, comparedValue, tolerance);
                    }
                case NumericConditionType.SuperiorOrEqual:
                    {
                        return IsSuperiorOrEqual(referenceValue, comparedValue, tolerance);
                    }
                default:
                    {
                        throw new NotImplementedException();
                    }
            }
        }

        /// <summary>
        /// With reference 10 and tolerance 2, only values above 12 pass; 12 itself fails here but
        /// passes SuperiorOrEqual.
        /// </summary>
        private static bool IsSuperior(double referenceValue, double comparedValue, double tolerance)
        {
            return comparedValue > referenceValue + tolerance;
        }

        private static bool IsSuperiorOrEqual(double referenceValue, double comparedValue, double tolerance)
        {
            return comparedValue >= referenceValue + tolerance;
        }

        /// <summary>
        /// With reference 10 and tolerance 2, only values below 8 pass; 8 itself passes
        /// InferiorOrEqual only.
        /// </summary>
        private static bool IsInferior(double referenceValue, double comparedValue, double tolerance)
        {
            return comparedValue < referenceValue - tolerance;
        }

        private static bool IsInferiorOrEqual(double referenceValue, double comparedValue, double tolerance)
        {
            return comparedValue <= referenceValue - tolerance;
        }

        #endregion
    }

}
