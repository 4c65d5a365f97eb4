using System;

namespace FendaVia.Influx.Operation
{
    /// <summary>
    ///     Represents an operation repository.
    /// </summary>
    public interface IOperationRepository : IDisposable
    {
        /// <summary>
        ///     Add a new <see cref="Operation" /> to the repository.
        /// </summary>
        /// <param name="operation">The operation to add to the repository.</param>
        void Add(Operation operation);

        /// <summary>
        ///     Ultra fast insert in repository.
        /// </summary>
        /// <param name="operations">Operation to insert in the repository.</param>
        void BulkInsert(Operation[] operations);

        /// <summary>
        ///     Gets all operations that satisfy the one or all criteria embedded in <see cref="OperationCriteria" />.
        /// </summary>
        /// <param name="criteria">The criteria to match.</param>
        /// <returns></returns>
        Operation[] Get(OperationCriteria criteria);

        /// <summary>
        /// Generic over Operation subtypes so the concrete type is kept at the call. Changes made
        /// here, or through Add, Update or Delete, target the repository context and are saved by
        /// SaveChanges. The repository implements IDisposable, so the caller owns its lifetime and
        /// should dispose it.
        /// </summary>
        void ApplyCurrentValues<TOperation>(TOperation operation) where TOperation : Operation;

        /// <summary>
        ///     Gets all operations from repository.
        /// </summary>
        /// <returns>All operations from repository.</returns>
        Operation[] GetAll();

        /// <summary>
        ///     Save changes done to context.
        /// </summary>
        void SaveChanges();

        /// <summary>
        ///     Update an existing <see cref="Operation" /> in the repository.
        /// </summary>
        /// <param name="operation">the operation to update in the repository.</param>
        void Update(Operation operation);

        /// <summary>
        ///     Delete an existing <see cref="Operation" /> from the repository.
        /// </summary>
        /// <param name="operation">the operation to delete from the repository.</param>
        void Delete(Operation operation);

        /// <summary>
        ///     Clear the repository.
        /// </summary>
        void DeleteAll();
    }
}
