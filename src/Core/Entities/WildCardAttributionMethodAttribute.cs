using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;


namespace FendaVia.Influx.Entities;

/// <summary>
/// Allow starting or ending wild card to an attribute
/// </summary>
/// <seealso cref="ValidationAttribute" />
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
public class AllowStartingOrEndingWildCardAttribute : ValidationAttribute
{
    /// <summary>
    ///     Character of the wild card
    /// </summary>
    private const char WildCard = '*';

    /// <summary>
    /// Determines whether the specified value is valid
    /// </summary>
    /// <param name="value"></param>
    /// <returns>
    ///   <c>true</c> if the specified value is valid; otherwise, <c>false</c>
    /// </returns>
    public override bool IsValid(object value)
    {
        // Null and non-string values are invalid.
        if (value is not string stringValue) 
        {
            return false;
        }

        if (stringValue.Contains(WildCard))
        {
            // Text between wildcards is counted, ignoring blank pieces, and more than one piece is
            // invalid. "*abc", "abc*", "*abc*" and "**" pass. "a*b" and "a * b" fail.
            if (stringValue.Split(WildCard)
                           .Where(part => !string.IsNullOrWhiteSpace(part))
                           .ToArray()
                           .Length
                > 1)
            {
                return false;
            }
        }

        return true;
    }
}
