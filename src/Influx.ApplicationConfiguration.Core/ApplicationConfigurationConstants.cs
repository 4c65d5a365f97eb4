/*
 * Configuration enums with explicit numbers; InfluxAuthorizationMode starts at 1, so its default 0
 * has no named member.
 */
namespace FendaVia.Influx.ApplicationConfiguration
{
    public enum EntityModelIndicatorOperator
    {
        Add = 0,

        Substract = 1,

        Multiply = 2,

        Divide = 3
    }

    public enum InfluxAuthorizationMode
    { 
        Local = 1,

        CentralApp = 2
    }

    public enum InfluxServiceHostType
    {
        Classic = 0,

        Restful = 1
    }
}
