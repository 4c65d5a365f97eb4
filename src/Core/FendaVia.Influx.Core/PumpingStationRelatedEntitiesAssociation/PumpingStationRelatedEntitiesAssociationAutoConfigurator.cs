/*
 * Makes the pump and weir links of each pumping station, in both the current and old station
 * types, match the entities that name that station as their parent. Pumps and weirs are first
 * grouped by parent id once. Each station is then compared against its group, and its associations
 * are replaced only where they differ. Only stations that changed are passed to UpdateEntity. A
 * station with more than one child weir throws, which stops the whole pass.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Extensions.Logging;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx
{
    public sealed class PumpingStationRelatedEntitiesAssociationAutoConfigurator : IConfigurationVersionAutoConfigurator
    {
        public void Configure(IAutoConfigurationVersionContext context)
        {
            ValidationHelper.IsNotNull(context);

            var logger = context.GetService<ILoggerFactory>().CreateLogger<PumpingStationRelatedEntitiesAssociationAutoConfigurator>();

            logger.LogInformation("Associating pump station's children...");

            // Groups pumps by their parent's id, so three pumps whose parent is station S give one
            // entry, S mapped to an array of those three pumps; parentless pumps are dropped.
            var pumps = context.Entities.OfType<Pump>()
                .Where(p => p.Parent != null)
                .GroupBy(p => p.Parent.Id)
                .ToDictionary(group => group.Key, values => values.ToArray());

            var weirs = context.Entities.OfType<Weir>()
                .Where(p => p.Parent != null)
                .GroupBy(p => p.Parent.Id)
                .ToDictionary(group => group.Key, values => values.ToArray());

            context.Entities.OfType<PumpingStation>().ForEach(station =>
            {
                // A station with no child pumps or weirs gets empty arrays, so any existing pump
                // or weir associations on it are cleared.
                var childPumps = pumps.ContainsKey(station.Id) ? pumps[station.Id] : Array.Empty<Pump>();
                var childWeirs = weirs.ContainsKey(station.Id) ? weirs[station.Id] : Array.Empty<Weir>();

                // The weir is passed as a setter because the assignment has to reach this
                // station's own Weir property; the station is updated if either the pumps or the
                // weir changed.
                if (AssociateEntities(childPumps, childWeirs, station, station.AssociatedPumps, station.Weir,
                    weir => { station.Weir = weir; }, logger))
                {
                    context.UpdateEntity(station);
                }
            });

            context.Entities.OfType<PumpingStationOld>().ForEach(station =>
            {
                var childPumps = pumps.ContainsKey(station.Id) ? pumps[station.Id] : Array.Empty<Pump>();
                var childWeirs = weirs.ContainsKey(station.Id) ? weirs[station.Id] : Array.Empty<Weir>();

                if (AssociateEntities(childPumps, childWeirs, station, station.AssociatedPumps, station.Weir,
                    weir => { station.Weir = weir; }, logger))
                {
                    context.UpdateEntity(station);
                }
            });
        }

        private bool AssociateEntities(Pump[] childPumps, Weir[] childWeirs, EntityBase station,
            Collection<Pump> associatedPumps, Weir associatedWeir, Action<Weir> weirSetter,
            ILogger<PumpingStationRelatedEntitiesAssociationAutoConfigurator> logger)
        {
            // Both calls run before the results are combined, so a pump change cannot skip the
            // weir check or its exception.
            var pumpsUpdated = AssociatePumps(childPumps, station, associatedPumps, logger);
            var weirUpdated = AssociateWeir(childWeirs, station, associatedWeir, weirSetter, logger);

            return pumpsUpdated || weirUpdated;
        }

        private bool AssociatePumps(Pump[] pumpChildren, EntityBase station, Collection<Pump> associatedPumps,
            ILogger<PumpingStationRelatedEntitiesAssociationAutoConfigurator> logger)
        {
            // Reassociates when the counts differ or an associated pump id is absent from the
            // children; for example, associated {A,B} against children {A,C} has equal counts but
            // B is missing, so the list is replaced.
            if (associatedPumps.Count != pumpChildren.Length ||
                !associatedPumps.All(p => pumpChildren.Any(childPump => childPump.Id == p.Id)))
            {
                // Clears and refills the station's own collection in place, so the station object
                // passed in carries the new pumps.
                associatedPumps.Clear();
                associatedPumps.AddRange(pumpChildren);

                logger.LogInformation(
                    $@"Pumping station '{station.Name}'({station.Id}) pumps updated with {associatedPumps.Count} pump(s)");

                return true;
            }

            logger.LogInformation($@"Pumping station '{station.Name}'({station.Id}) pumps not updated");

            return false;
        }

        private bool AssociateWeir(Weir[] weirChildren, EntityBase station, Weir associatedWeir, Action<Weir> weirSetter,
            ILogger<PumpingStationRelatedEntitiesAssociationAutoConfigurator> logger)
        {
            // A station may have at most one child weir; a second one makes this throw rather than
            // pick one.
            if (weirChildren.Length > 1)
            {
                throw new ArgumentException($"Pumping station '{station.Name}'({station.Id}) has more than one weir as children");
            }

            var weir = weirChildren.Length == 0 ? null : weirChildren[0];

            // Compares ids with null propagation, so no child weir and no associated weir count as
            // equal, while a child weir with none associated, or the reverse, triggers the setter.
            if (weir?.Id != associatedWeir?.Id)
            {
                var weirName = (weir == null) ? "empty" : $@"'{weir.Name}'({weir.Id})";
                logger.LogInformation($@"Pumping station '{station.Name}'({station.Id}) update with {weirName})");

                weirSetter(weir);

                return true;
            }

            logger.LogInformation($@"Pumping station '{station.Name}'({station.Id}) weir not updated");

            return false;
        }
    }
}
