// Stand-in for the Em2s platform's base of identified objects: every entity is an object known by its identifier.
namespace FendaVia.Em2s
{
    /// <summary>An object known by its identifier.</summary>
    public partial interface IObjectBase
    {
        Guid Id { get; }
    }

    public partial interface IEntityBase : IObjectBase
    {
    }
}
