/*
 * Manages flux diagrams kept in a repository, converting stored FluxDiagram objects into
 * FluxDiagramItem objects and filtering or gating them by the current user's hierarchy rights.
 * Create and update reject a diagram when any of its parent hierarchy node ids is already listed
 * as a parent of another stored diagram. Every read goes through GetFluxDiagrams(), which loads
 * all diagrams, so filtering happens in memory afterwards. Single-item reads attach an
 * ItemPermission worked out from the diagram's parents. The asynchronous authorization calls are
 * waited on synchronously with GetAwaiter().GetResult().
 */
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.Security;
using FendaVia.Influx.SpecializedRepositories;
using FendaVia.Influx.Em2sExtensions.Hierarchies;
using FendaVia.Em2s;
using Lordetro.Em2s.Application.Authorization;

namespace FendaVia.Influx.DataServices
{
    public class FluxDiagramManager : IFluxDiagramManager
    {
        private readonly IFluxDiagramRepository fluxDiagramRepository;
        private readonly IAuthorizationChecker authorizationChecker;
        private readonly IUDHierarchyService udHierarchyService;
        private readonly IHierarchyService hierarchyService;

        public FluxDiagramManager(
            IFluxDiagramRepository fluxDiagramRepository,
            IAuthorizationChecker authorizationChecker,
            IUDHierarchyService udHierarchyService,
            IHierarchyService hierarchyService
        )
        {
            this.fluxDiagramRepository = fluxDiagramRepository;
            this.authorizationChecker = authorizationChecker;
            this.udHierarchyService = udHierarchyService;
            this.hierarchyService = hierarchyService;

        }

        public void CreateFluxDiagram(FluxDiagramItem item)
        {
            var domainItem = new FluxDiagram(item);

            // The conflict check runs before Save, so a rejected item is never written.
            if (CheckIfHierarchyParentAlreadyPresentInAnotherFluxDiagram(domainItem))
            {
                throw new InvalidOperationException("Flux diagram creation error! hierarchy exists with another flux diagram.");
            }

            fluxDiagramRepository.Save(domainItem);
        }

        public IEnumerable<FluxDiagramItem> GetFluxDiagrams()
        {
            var fluxDiagrams = fluxDiagramRepository.GetAll();
            // Every read path starts here, so each query loads the full set of diagrams from the
            // repository before any filtering.
            return fluxDiagrams.SelectNonNull(
                    fd => new FluxDiagramItem
                    {
                        Name = fd.Name,
                        Description = fd.Description,
                        Id = fd.Id,
                        Parents = fd.Parents,
                        Diagram = fd.Diagram
                    }
                );
        }

        /// <summary>
        /// Admins asking for a root node (a direct child of the UD default hierarchy) get every
        /// diagram. Otherwise a diagram is kept only when one of its parents is hierarchyId or a
        /// descendant of it. For example, a diagram with parents {A} is kept for a query on B when
        /// A lies under B.
        /// </summary>
        public IEnumerable<FluxDiagramItem> GetFluxDiagrams(Guid hierarchyId)
        {
            // The admin flag is computed once before the filter, not once per diagram.
            bool isCurrentUserAdmin = authorizationChecker.IsCurrentUserAdmin().ConfigureAwait(false).GetAwaiter().GetResult();
            IEnumerable<Guid> rootNodesId = udHierarchyService.GetChildren(UDHierarchyDefinitions.UDDefaultHierarchy).Select(node => node.Id);
            return GetFluxDiagrams()
                .Where(item => 
                    (isCurrentUserAdmin && rootNodesId.Contains(hierarchyId)) ||
                    hierarchyService.ContainsChildren(hierarchyId, item.Parents?.SelectNonNull(parent => parent.Id)))
                .ToReadOnlyCollection();
        }

        public FluxDiagramItemWithPermission GetFluxDiagram(Guid id)
        {
            // SingleOrDefault returns null when no diagram has this id and throws if two share it.
            var fluxDiagramItem = GetFluxDiagrams().SingleOrDefault(item => item.Id == id);
            if (fluxDiagramItem is { } nonNullFluxDiagramItem)
            {
                var permission = GetItemPermission(nonNullFluxDiagramItem);
                // When neither right is granted, the item is withheld but the permission is still
                // returned. This lets callers tell "not found" (null result) apart from "not
                // allowed" (null Item).
                return new FluxDiagramItemWithPermission { Item = permission.CanView || permission.CanManage ? nonNullFluxDiagramItem : null, Permission = permission };
            }

            return null;
        }

        public FluxDiagramItemWithPermission GetFluxDiagramByParent(Guid id)
        {
            // SingleOrDefault throws if more than one diagram lists this node as a parent. The
            // conflict check in create and update is what keeps that to one.
            var fluxDiagramItem = GetFluxDiagrams().SingleOrDefault(item => item.Parents != null && item.Parents.Any(parent => parent.Id == id));
            if (fluxDiagramItem is { } nonNullFluxDiagramItem)
            {
                var permission = GetItemPermission(nonNullFluxDiagramItem);
                return new FluxDiagramItemWithPermission { Item = permission.CanView || permission.CanManage ? nonNullFluxDiagramItem : null, Permission = permission };
            }
            
            return null;
        }

        public void CopyFluxDiagram(Guid id)
        {
            id.ToString().IsValidGuid(nameof(id));
            var fluxDiagram = fluxDiagramRepository.Get(id);
            var copy = FluxDiagram.Copy(fluxDiagram);
            fluxDiagramRepository.Save(copy);
        }

        public void UpdateFluxDiagram(Guid id, FluxDiagramItem fluxDiagram)
        {
            id.ToString().IsValidGuid(nameof(id));
            fluxDiagram.IsNotNull(nameof(fluxDiagram));
            var fluxDiagramToUpdate = fluxDiagramRepository.Get(id);

            if (fluxDiagramToUpdate is null)
            {
                throw new InvalidOperationException($"No flux diagram to update for id : {id}");
            }

            // Name, description and parents come from the request, but the drawing comes from the
            // stored diagram. This call therefore never changes the content;
            // UpdateFluxDiagramContent does that.
            var updatedFluxDiagram = GetUpdatedFluxDiagramWithContentAsItWas(fluxDiagramToUpdate, fluxDiagram);

            // The rebuilt object keeps the stored Id, so the diagram's own current parents do not
            // count as a conflict.
            if (CheckIfHierarchyParentAlreadyPresentInAnotherFluxDiagram(updatedFluxDiagram))
            {
                throw new InvalidOperationException("Flux diagram update error! hierarchy exists with another flux diagram.");
            }

            fluxDiagramRepository.Save(updatedFluxDiagram);
        }

        public void UpdateFluxDiagramContent(Guid id, Diagram diagram)
        {
            id.ToString().IsValidGuid(nameof(id));
            var fluxDiagramToUpdate = fluxDiagramRepository.Get(id);

            if (fluxDiagramToUpdate is null)
            {
                throw new InvalidOperationException($"No flux diagram to update for id : {id}");
            }

            // Only the content changes and the parents stay as stored, so no conflict check is
            // needed here.
            fluxDiagramToUpdate.Diagram = diagram;
            fluxDiagramRepository.Save(fluxDiagramToUpdate);
        }

        public void DeleteFluxDiagram(Guid id)
        {
            id.ToString().IsValidGuid(nameof(id));
            var fluxDiagram = fluxDiagramRepository.Get(id);
            // Deleting an unknown id does nothing instead of throwing.
            if (fluxDiagram is null)
            {
                return;
            }

            fluxDiagramRepository.Delete(fluxDiagram);
        }

        private FluxDiagram GetUpdatedFluxDiagramWithContentAsItWas(FluxDiagram toCopy, FluxDiagramItem newInfo)
        {
            return new FluxDiagram
            {
                Id = toCopy.Id,
                Name = newInfo.Name,
                Description = newInfo.Description,
                Parents = newInfo?.Parents,
                Diagram = toCopy?.Diagram
            };
        }

        /// <summary>
        /// Get permission of the underlying flux diagram by matching hierarchies with flux diagrams parents.
        /// </summary>
        /// <param name="item">Underlying flux diagram</param>
        /// <returns>Matched permission</returns>
        private ItemPermission GetItemPermission(FluxDiagramItem item)
        {
            // A diagram with no parents is visible to everyone and manageable only by admins.
            if (item.Parents == null || !item.Parents.Any())
            {
                return new ItemPermission { CanView = true, CanManage = authorizationChecker.IsCurrentUserAdmin().ConfigureAwait(false).GetAwaiter().GetResult()};
            }
            var parentsIds = item.Parents?.SelectNonNull(parent => parent.Id);

            var canView = false;
            var canManage = false;
            // The FluxDiagramManager permission on any parent grants both rights and stops the
            // loop. ViewData grants view only and keeps looking for manage. For example, with
            // parents {A, B}, ViewData on A and manager on B, A sets canView, then B sets both and
            // breaks, giving {true, true}.
            foreach (var parentId in parentsIds)
            {
                if (authorizationChecker.IsGrantedAsync(InfluxHierarchicalPermissions.FluxDiagramManager, new SecurableHierarchyNode(parentId)).GetAwaiter().GetResult())
                {
                    canManage = true;
                    canView = true;
                    break;
                }
                if (authorizationChecker.IsGrantedAsync(PlatformHierarchicalPermissions.ViewData, new SecurableHierarchyNode(parentId)).GetAwaiter().GetResult())
                {
                    canView = true;
                }
            }

            return new ItemPermission { CanView = canView, CanManage = canManage };
        }

        /// <summary>
        /// Determine if the parents of the flux diagram are already present in another flux diagram.
        /// </summary>
        /// <param name="fluxDiagram">Flux diagram to check</param>
        /// <returns>true : parent(s) already present in other flux diagram(s) | false : no parent(s) of the flux diagram present in another one</returns>
        private bool CheckIfHierarchyParentAlreadyPresentInAnotherFluxDiagram(FluxDiagram fluxDiagram)
        {
            // A diagram without parents never conflicts, so any number of parentless diagrams can
            // coexist.
            if (fluxDiagram.Parents == null || !fluxDiagram.Parents.Any()) {
                return false;
            }
            var parentsIds = fluxDiagram.Parents;
            // Excluding the diagram's own Id lets an update keep its existing parents without
            // clashing with itself.
            var idsOfParentAlreadyUsed = fluxDiagramRepository.GetAll()
                .Where(fd => fd.Id != fluxDiagram.Id)
                .SelectMany(fd => fd.Parents != null ? fd.Parents.Select(p => p.Id) : Enumerable.Empty<Guid>())
                .ToList();
            // For example, if other diagrams use {P1, P2} and this one has {P2, P3}, the
            // intersection {P2} is not empty, so the method returns true.
            if (!idsOfParentAlreadyUsed.Intersect(parentsIds.Select(p => p.Id)).Any())
            {
                return false;
            }

            return true;
        }
    }
}
