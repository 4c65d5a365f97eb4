using System;

namespace FendaVia.Influx.Operation
{
    /// <summary>
    ///     Represents an element repository.
    /// </summary>
    public interface IElementRepository : IDisposable
    {
        /// <summary>
        ///     Add a new element to the repository.
        /// </summary>
        /// <param name="element">The element to add to the repository.</param>
        void Add(Element element);

        /// <summary>
        ///     Ultra fast insert in repository.
        /// </summary>
        /// <param name="elements">Elements to insert in the repository.</param>
        void BulkInsert(Element[] elements);

        /// <summary>
        ///     Gets elements satisfying one or all conditions embedded into <see cref="ElementCriteria" />.
        /// </summary>
        /// <param name="criteria">The criteria to match.</param>
        /// <returns></returns>
        Element[] Get(ElementCriteria criteria);

        /// <summary>
        /// Constrained to Element subtypes so the caller's concrete type is kept. Like Add, Update
        /// and Delete, this works on the repository context, and SaveChanges is what saves changes
        /// done to that context. The repository is IDisposable, so dispose it when done.
        /// </summary>
        void ApplyCurrentValues<TElement>(TElement element) where TElement : Element;

        /// <summary>
        ///     Gets all elements from repository.
        /// </summary>
        /// <returns>All elements from repository.</returns>
        Element[] GetAll();

        /// <summary>
        ///     Save changes done to context.
        /// </summary>
        void SaveChanges();

        /// <summary>
        ///     Update an existing element in the repository.
        /// </summary>
        /// <param name="element">the element to update in the repository.</param>
        void Update(Element element);

        /// <summary>
        ///     Delete an existing element from the repository.
        /// </summary>
        /// <param name="element">the element to delete from the repository.</param>
        void Delete(Element element);

        /// <summary>
        ///     Clear the repository.
        /// </summary>
        void DeleteAll();
    }
}
