/*
 * Abstract data-contract base for sensors that adds no members to Equipment.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
namespace FendaVia.Influx.Entities {
  [DataContract(Name = "Sensor", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
  public abstract class Sensor : Equipment {
  }
}
