/*
 * Describes a polling client: its id, name, the views it registered and the last tick it was seen.
 * The notification manager refreshes TickCount and RegisteredViews when the client registers
 * again, and drops the client once TickCount falls outside the expiry window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace FendaVia.Influx.Execution
{
    public class NotificationSubcription
    {
        public NotificationSubcription(Guid clientIdentifier, string clientName, IEnumerable<Guid> registeredViews)
        {
            this.Identifier = clientIdentifier;
            this.Name = clientName;
            this.TickCount = InfluxEnvironment.TickCount;
            
            // The views are first copied into a new list, so later changes to the caller's
            // sequence do not show here.
            this.RegisteredViews = new(registeredViews.ToList());
        }

        public Guid Identifier
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        public long TickCount
        {
            get;

            set;
        }

        public Collection<Guid> RegisteredViews
        {
            get;
            set;
        }
    }
}
