/*
 * Filters hierarchy nodes by the current user's rights, with privileged users seeing everything.
 * The constructor reads user names and hierarchy ids from an XML file in the data directory into
 * userRights. Filter uses the user's profile node ids, adds each root node whose entity or an
 * ancestor is among them, flattens the tree and keeps nodes whose id is in that list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using FendaVia.Em2s;
using FendaVia.Influx.Execution;
using Lordetro.Em2s.Application.Authorization;

namespace FendaVia.Influx.Hierarchies
{
    /// <summary>
    /// Filters the root hierarchies nodes depending on the user rights based on the HierarchyRights.Config file 
    /// for basic authentication
    /// </summary>
    public class AccessLevelBasicFileFilter : IHierarchyRightsFilter
    {
        private const string FileName = "HierarchyRights.Config";
        private readonly IInfluxContext influxContext;
        private readonly IExecutionEntityStore entityStore;
        private readonly IAuthorizationChecker authorizationChecker;
        private readonly IUserManagementService userManagementService;

        /// <summary>
        /// Filled once, at construction, from the rights file.
        /// </summary>
        private readonly List<UserRight> userRights = new List<UserRight>();

        public AccessLevelBasicFileFilter(IInfluxContext influxContext,
                    IExecutionEntityStore entityStore, IAuthorizationChecker authorizationChecker,
                    IUserManagementService userManagementService)
        {
            // Runs before the injected services are stored; it uses only the static data
            // directory, so the order does not matter. A missing or malformed file makes
            // construction throw.
            LoadSettings();
            this.influxContext = influxContext;
            this.entityStore = entityStore;
            this.authorizationChecker = authorizationChecker;
            this.userManagementService = userManagementService;
        }


        public IEnumerable<HierarchyNodeView> Filter(IEnumerable<HierarchyNodeView> rootNodes)
        {
            // Admins and holders of the platform manager role bypass every check and receive the
            // input unchanged.
            if (  authorizationChecker.IsCurrentUserAdmin().ConfigureAwait(false).GetAwaiter().GetResult()
                || authorizationChecker.HasRole(PlatformRoles.GestionnaireAquadvancedEnergieEau).ConfigureAwait(false).GetAwaiter().GetResult())
            {
                return rootNodes;
            }

            var user = userManagementService.GetCurrentUserAsync().ConfigureAwait(false).GetAwaiter().GetResult();
             
            var accessibleNodeIds = user.Profiles.Select(x => x.NodeId).ToList();

            // Each root whose entity or any ancestor appears in the profiles is allowed; the final
            // query then keeps, from the flattened tree, only nodes whose id is in the list, so a
            // child survives only on its own id.
            foreach (var rootNode in rootNodes)
            {
                //If we are an accessible node throw out he entityhierarchy and include it's parents and our selves
                var item = entityStore.GetEntity(rootNode.Id);

                var possibleNodes = new List<FendaVia.Em2s.EntityBase>() { item };
                possibleNodes.AddRange(entityStore.GetAllParents(item));

                if (possibleNodes.Any(parent => accessibleNodeIds.Contains(parent.Id)))
                    accessibleNodeIds.Add(rootNode.Id);
            }

            //Throw out any root hierarchies which we can never reach because our parents are not included
            return rootNodes
                        .RecursiveSelect(n=>n.Children)
                            .ToList()
                                .Where(n => accessibleNodeIds.Contains(n.Id));

        }


        /// <summary>
        /// Expects a UserRights root holding UserRight elements with a Name attribute, each with
        /// Hierarchy children carrying an Id attribute.
        /// </summary>
        private void LoadSettings()
        {
            var filePath = Path.Combine(InfluxEnvironment.DataDirectory, FileName);
            var document = XDocument.Load(filePath);

            foreach (var userRight in document.Element("UserRights").Elements("UserRight"))
            {
                var userName = userRight.GetStringAttribute("Name");
                foreach (var hierarchyNode in userRight.Elements("Hierarchy"))
                {
                    // Guid.Parse throws FormatException on an Id that is not a GUID, which aborts
                    // loading; one user may get several entries.
                    userRights.Add(new UserRight(userName, Guid.Parse(hierarchyNode.GetStringAttribute("Id"))));
                }
            }

        }


        private class UserRight
        {
            public UserRight(string userName, Guid id)
            {
                UserName = userName;
                Id = id;
            }

            public string UserName { get; private set; }

            public Guid Id { get; set; }
        }
    }

}
