/*
 * Makes sure the configuration has an organizational entity. When none exists, it adds one named
 * "Organization 1" and moves every top-level container and area under it, saving each change. When
 * any organizational entity already exists, the run does nothing, so repeating it changes nothing.
 */
using Lordetro.Em2s.Application.Entities;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.Configuration.Providers
{
    public class ConfigurationOrganizationalEntitiesAutoConfigurator : IConfigurationVersionAutoConfigurator
    {
        public void Configure(IAutoConfigurationVersionContext context)
        {
            if (context.Entities.OfType<OrganizationalEntity>().Any())
            {
                return;
            }

            var organizationalEntity = new OrganizationalEntity()
            {
                Name = "Organization 1"
            };

            context.AddEntity(organizationalEntity);
            var entities = new List<IInfluxEntity>();
            entities.AddRange(context.Entities.OfType<Container>().Where(container => container.Parent == null));
            entities.AddRange(context.Entities.OfType<IArea>().Where(area => area.Parent == null));

            // Only entities deriving from EntityBase are re-parented and updated here. Root
            // containers or areas of other types keep a null Parent.
            foreach (var entity in entities.OfType<EntityBase>())
            {
                entity.Parent = organizationalEntity;
                context.UpdateEntity(entity);
            }
        }
    }
}
