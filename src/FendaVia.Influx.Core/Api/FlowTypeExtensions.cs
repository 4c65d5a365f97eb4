/*
 * Maps the four flow types A2 to A5 to a colour name and to a resource text. Both methods throw
 * NotSupportedException for any other value.
 */
namespace FendaVia.Influx.Entities;

#region

using System;

#endregion

public static class FlowTypeExtensions
{
    #region Public Methods and Operators

    /// <summary>
    /// For example, FlowType.A3.GetColor() returns "purple".
    /// </summary>
    public static string GetColor(this FlowType flowType)
    {
        switch (flowType)
        {
            case FlowType.A2:
                return "orange";

            case FlowType.A3:
                return "purple";

            case FlowType.A4:
                return "darkblue";

            case FlowType.A5:
                return "lightblue";

            // Any other enum member or cast integer throws here, so a new flow type needs a case
            // both here and in GetTranslation.
            default:
                throw new NotSupportedException($"Color is not defined for current flow type {flowType}");
        }
    }

    /// <summary>
    /// Not an extension method, since the parameter has no this, so it is called as
    /// FlowTypeExtensions.GetTranslation(type).
    /// </summary>
    public static string GetTranslation(FlowType type)
    {
        switch (type)
        {
            case FlowType.A2:
                return EntitiesResources.UpStreamOverflows;

            case FlowType.A3:
                return EntitiesResources.Inflow;

            case FlowType.A4:
                return EntitiesResources.Outflow;

            case FlowType.A5:
                return EntitiesResources.ByPasses;

            default:
                throw new NotSupportedException($"flow type {type} is unknown");
        }
    }
    #endregion
}
