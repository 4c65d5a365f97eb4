using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx;

public static class EntityStoreExtensions
{
    #region IExecutionEntityStore Extensions

    /// <summary>
    ///     Retourne l'entité d'identifiant <paramref name="entityId" />
    /// </summary>
    /// <param name="store">Magasin d'entités d'exécution</param>
    /// <param name="entityId">Identifiant d'entité recherchée.</param>
    /// <returns>Entité d'identifiant <paramref name="entityId" />></returns>
    /// <exception cref="InvalidOperationException">Aucune entité trouvée pour l'identifiant spécifié.</exception>
    public static EntityBase GetEntity(this IExecutionEntityStore store,
        Guid entityId)
    {
        ValidationHelper.IsNotNull(store);

        var entity = store.GetEntityIfExists(entityId);

        if (entity == null)
            throw new InvalidOperationException(
                StringHelper.FormatCurrentCulture(ServiceResources.EntityDoNotExists, entityId));

        return entity;
    }

    /// <summary>
    ///     Retourne l'entité d'identifiant <paramref name="entityId" /> s'il elle existe.
    /// </summary>
    /// <param name="store">Magasin d'entités d'exécution</param>
    /// <param name="entityId">Identifiant d'entité recherchée.</param>
    /// <returns>
    ///     Entité d'identifiant <paramref name="entityId" />>
    ///     Si aucune entité ne correspond à l'identifiant spécifié, retourne <c>null</c>.
    /// </returns>
    public static EntityBase TryGetEntity(this IExecutionEntityStore store,
        Guid entityId)
    {
        ValidationHelper.IsNotNull(store);

        return store.GetEntityIfExists(entityId);
    }

    /// <summary>
    ///     Retourne l'entité d'identifiant <paramref name="entityId" /> réifiée en <typeparamref name="TEntity" />
    /// </summary>
    /// <param name="store">Magasin d'entités d'exécution</param>
    /// <param name="entityId">Identifiant d'entité recherchée.</param>
    /// <returns>Entité d'identifiant <paramref name="entityId" />>Réifiée en <typeparamref name="TEntity" />></returns>
    /// <exception cref="InvalidOperationException">Aucune entité trouvée pour l'identifiant spécifié.</exception>
    public static TEntity
        GetEntity<TEntity>(this IExecutionEntityStore store, Guid entityId)
        where TEntity : EntityBase
    {
        ValidationHelper.IsNotNull(store);

        return (TEntity)GetEntity(store, entityId);
    }

    /// <summary>
    ///     Retourne l'entité d'identifiant <paramref name="entityId" /> réifiée en <typeparamref name="TEntity" /> si elle
    ///     existe.
    /// </summary>
    /// <param name="store">Magasin d'entités d'exécution</param>
    /// <param name="entityId">Identifiant d'entité recherchée.</param>
    /// <returns>
    ///     Entité d'identifiant <paramref name="entityId" />>Réifiée en <typeparamref name="TEntity" />> Si aucune entité
    ///     trouvée pour l'identifiant spécifié ou impossibilité de la réifier, retourne la valeur
    ///     <c>null</c>.
    /// </returns>
    public static TEntity
        TryGetEntity<TEntity>(this IExecutionEntityStore store, Guid entityId)
        where TEntity : EntityBase
    {
        ValidationHelper.IsNotNull(store);

        return TryGetEntity(store, entityId) as TEntity;
    }

    /// <summary>
    ///     Retourne la première entité singleton du type <typeparamref name="T" /> spécifié
    /// </summary>
    ///
    /// <typeparam name="T">Type de l'entité singleton à retourner</typeparam>
    ///
    /// <param name="store">Magasin d'entités d'exécution</param>
    ///
    /// <returns>
    ///     Première entité trouvée du type <typeparamref name="T" />.
    ///     Si aucune entité de type <typeparamref name="T" /> n'est trouvée, lance une exception.
    /// </returns>
    ///
    /// <exception cref="Influx.Execution.InflexExecutionInvalidOperationException">
    ///     Aucune entité singleton de type
    ///     <typeparamref name="T" /> trouvée.
    /// </exception>
    public static T GetSingleton<T>(this IExecutionEntityStore store)
        where T : EntityBase
    {
        ValidationHelper.IsNotNull(store);
        return (T)store.GetSingleton(typeof(T));
    }

    /// <summary>
    ///     Retourne les entités de type <typeparamref name="T" /> spécifié
    /// </summary>
    ///
    /// <typeparam name="T">Type des entités à retourner au type</typeparam>
    ///
    /// <param name="store">Magasin d'entités d'exécution</param>
    ///
    /// <returns><see cref="System.Array" /> des entités de type <typeparamref name="T" />.</returns>
    ///
    public static T[] GetEntities<T>(this IExecutionEntityStore store) where T : EntityBase
    {
        return store.GetEntities(typeof(T)).Cast<T>().ToArray();
    }

    public static TEntity[] GetEntitiesInsideArea<TEntity>(this IExecutionEntityStore store,
        IGeographicArea area) where TEntity : ILocalizableEntity
    {
        ValidationHelper.IsNotNull(store);
        return store.GetEntitiesInsideArea(area).OfType<TEntity>().ToArray();
    }

    /// <summary>
    ///     Retourne l'ancêtre de type <typeparamref name="TAncestor" /> de l'entité passée en argument
    /// </summary>
    /// <param name="store">Magasin d'entités d'exécution</param>
    /// <param name="entity">entité dont on veut connaître l'ancêtre</param>
    /// <returns>Ancêtre de type <typeparamref name="TAncestor" /> de l'entité spécifiée.</returns>
    public static TAncestor FindAncestor<TAncestor>(this IExecutionEntityStore store, EntityBase entity)
    {
        ValidationHelper.IsNotNull(store);
        ValidationHelper.IsNotNull(entity);

        return FindAncestor<TAncestor>(entity);
    }

    /// <summary>
    ///     Retourne l'ancêtre de type <typeparamref name="TAncestor" /> de l'entité passée en argument
    /// </summary>
    /// <param name="store">Magasin d'entités d'exécution</param>
    /// <param name="entity">entité dont on veut connaître l'ancêtre</param>
    /// <returns>Ancêtre de type <typeparamref name="TAncestor" /> de l'entité spécifiée.</returns>
    public static TAncestor FindAncestor<TAncestor>(this IEntityStore store, EntityBase entity)
    {
        ValidationHelper.IsNotNull(store);
        ValidationHelper.IsNotNull(entity);

        return FindAncestor<TAncestor>(entity);
    }

    /// <summary>
    ///     Retourne la liste des parents de l'entité passée en argument
    /// </summary>
    /// <param name="store">Magasin d'entités d'exécution</param>
    /// <param name="entity">entité dont on veut connaître l'ancêtre</param>
    /// <returns>Liste des parents de l'entité spécifiée.</returns>
    public static EntityBase[] GetAllParents(this IExecutionEntityStore store,
        EntityBase entity)
    {
        ValidationHelper.IsNotNull(store);
        ValidationHelper.IsNotNull(entity);
        var safeGuard = 0;
        var results = new List<EntityBase>();
        var actual = entity;

        while (actual.Parent != null)
        {
            actual = actual.Parent;
            results.Add(actual);

            if (safeGuard++ > 50)
                return new EntityBase[0];
        }

        results.Reverse();

        return results.ToArray();
    }

    /// <summary>
    ///     Retourne la liste des enfants de type<typeparamref name="TChild" />de l'entité passée en argument
    /// </summary>
    /// <param name="store">Magasin d'entités d'exécution</param>
    /// <param name="entity">entité dont on veut connaître l'enfant</param>
    /// <returns>liste d'enfants de type <typeparamref name="TChild" /> de l'entité spécifiée.</returns>
    public static IEnumerable<TChild> GetChildren<TChild>(this IExecutionEntityStore store,
        IEntityBase entity)
    {
        ValidationHelper.IsNotNull(store);
        ValidationHelper.IsNotNull(entity);

        return store.GetChildren(entity).OfType<TChild>();
    }

    /// <summary>
    ///     Retourne la liste des enfants de type<typeparamref name="TChild" />de l'entité passée en argument
    /// </summary>
    /// <param name="store">Magasin d'entités d'exécution</param>
    /// <param name="entity">entité dont on veut connaître l'enfant</param>
    /// <returns>liste d'enfants de type <typeparamref name="TChild" /> de l'entité spécifiée.</returns>
    public static IEnumerable<TChild> GetChildren<TChild>(this IEntityStore store,
        IEntityBase entity)
    {
        ValidationHelper.IsNotNull(store);
        ValidationHelper.IsNotNull(entity);

        return store.Entities
            .Where(e => e.Parent != null && e.Parent == entity)
            .OfType<TChild>();
    }

    /// <summary>
    ///     Retourne la liste des descendants de type <typeparamref name="TDescendant" /> de l'entité passée en argument
    /// </summary>
    /// <param name="store">Magasin d'entités d'exécution</param>
    /// <param name="entity">entité dont on veut connaître les descendants</param>
    /// <returns>liste de descendants de type <typeparamref name="TDescendant" /> de l'entité spécifiée.</returns>
    public static IEnumerable<TDescendant>
        FindDescendant<TDescendant>(this IExecutionEntityStore store, EntityBase entity)
        where TDescendant : IEntityBase
    {
        ValidationHelper.IsNotNull(store);
        ValidationHelper.IsNotNull(entity);

        var results = new List<TDescendant>();
        var visited = new HashSet<Guid>();

        FillDescendant(entity, store, ref results, ref visited);

        return results;
    }

    /// <summary>
    ///     Retourne la liste des descendants de type <typeparamref name="TDescendant" /> de l'entité passée en argument
    /// </summary>
    /// <param name="entities">entités collection quelconque des entités</param>
    /// <param name="entity">entité dont on veut connaître les descendants</param>
    /// <returns>liste de descendants de type <typeparamref name="TDescendant" /> de l'entité spécifiée.</returns>
    public static IEnumerable<TDescendant> FindDescendant<TDescendant>(this IReadOnlyCollection<EntityBase> entities,
        IEntityBase entity)
    {
        ValidationHelper.IsNotNull(entities);
        ValidationHelper.IsNotNull(entity);

        var results = new List<TDescendant>();

        var visited = new Dictionary<Guid, Guid>();

        FillDescendant(entities, entity, results, visited);

        return results;
    }

    #endregion IExecutionEntityStore Extensions

    public static bool HasChildren<TDescendant>(this IExecutionEntityStore store, EntityBase entity)
    {
        ValidationHelper.IsNotNull(store);
        ValidationHelper.IsNotNull(entity);

        return store.Entities.Any(e=>e.Parent == entity && e is TDescendant);
    }

    public static void AddEntities(this IExecutionEntityStore store, params EntityBase[] entities)
    {
        ValidationHelper.IsNotNull(store);
        ValidationHelper.IsNotNull(entities);

        store.AddEntities(entities);
    }

    #region Private methods

    private static TAncestor FindAncestor<TAncestor>(EntityBase entity)
    {
        var currentEntity = entity;
        var safeGuard = 0;
        while (currentEntity != null)
        {
            if (currentEntity is TAncestor entityValue)
                return entityValue;

            currentEntity = currentEntity.Parent;

            if (safeGuard++ > 50)
                break;
        }

        return default;
    }

    private static void FillDescendant<TDescendant>(IReadOnlyCollection<EntityBase> store, IEntityBase entity,
        List<TDescendant> result,
        Dictionary<Guid,
            Guid> visited)
    {
        if (visited.ContainsKey(entity.Id))
            return;
        visited.Add(entity.Id, entity.Id);

        var children = store.Where(e => e.Parent == entity).ToList();
        result.AddRange(children.OfType<TDescendant>());
        children.ForEach(e => FillDescendant(store, e, result, visited));
    }

    private static void FillDescendant<TDescendant>(IEntityBase entity, IExecutionEntityStore entityStore,
        ref List<TDescendant> result,
        ref HashSet<Guid> visited) where TDescendant : IEntityBase
    {
        if (!visited.Add(entity.Id)) return;

        var children = entityStore.GetChildren(entity);
        result.AddRange(children.OfType<TDescendant>());
        foreach (var child in children) FillDescendant(child, entityStore, ref result, ref visited);
    }

    #endregion Private methods
}
