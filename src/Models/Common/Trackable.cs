using Newtonsoft.Json;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Classe de base des entités pouvant être localisées.
    /// </summary>
    [DataContract(Name = "Trackable", Namespace = Namespaces.Influx)]
    public abstract class Trackable : InfluxEntity
    {
        /// <summary>
        /// Constructeur sans paramètre
        /// </summary>
        public Trackable()
        {
            Location = new Location();
            // Coordinates are reset to 0 after the Location assignment, so a new instance has no
            // location.
            Latitude = 0d;
            Longitude = 0d;
        }

        /// <summary>
        /// Localisation de l'entité suivi par position
        /// </summary>
        public Location Location
        {
            get
            {
                // Zero means unset. A point exactly on the equator or the prime meridian reads as
                // having no location.
                return Latitude != 0d && Longitude != 0d ? new Location(Latitude, Longitude) : null;
            }
            set
            {
                // Assigning null resets both coordinates to 0.
                Latitude = value?.Latitude ?? 0d;
                Longitude = value?.Longitude ?? 0d;
            }
        }

        /// <summary>
        /// Latitude de l'entité suivi par position
        /// </summary>
        [ExecutionPersistable]
        public double Latitude { get; set; }

        /// <summary>
        /// Longitude de l'entité suivi par position
        /// </summary>
        [ExecutionPersistable]
        public double Longitude { get; set; }

        /// <summary>
        /// Validité de la position GPS pour affichage carte
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Uses the same zero rule as the Location getter.
                return Latitude != 0 && Longitude != 0;
            }
        }
    }
}
