/*
 * Maps a custom hierarchy name to the name of its entities hierarchy when a definition with that
 * name is registered with the hierarchy service, and returns an empty string otherwise.
 */
using Microsoft.Extensions.Configuration;
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;

namespace FendaVia.Influx.Hierarchies
{
    public class CustomEntityHierarchyNameResolver : ICustomEntityHierarchyNameResolver
    {
        private readonly FendaVia.Em2s.Hierarchies.IHierarchyService em2sHierarchyService;
        
        public CustomEntityHierarchyNameResolver(
            FendaVia.Em2s.Hierarchies.IHierarchyService em2sHierarchyService)
        {
            this.em2sHierarchyService = em2sHierarchyService;
        }

        public string TryGetHierarchyName(string hierarchyName)
        {
            // For example, "Sites" is checked as "Sites___$Entities".
            var ceHierarchyName = CustomEntitiesHierarchyBuilder.BuildHierarchyName(hierarchyName);
            
            // This relies on GetDefinition returning null for an unknown name.
            if(em2sHierarchyService.GetDefinition(ceHierarchyName) != null)
            {
                return ceHierarchyName;
            }

            // The failure result is an empty string, not null, so callers should test with
            // IsNullOrEmpty.
            return string.Empty;
        }
    }
}
