using System;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;
using System.Collections.Generic;

namespace FendaVia.Influx
{
	/// <summary>
	///   Extensions methods for <see cref="EntityBase" />.
	/// </summary>
	public static class EntityBaseExtension
	{
		/// <summary>
		/// Get the full path of the given <paramref name="entity" />, displayed with its ancestors
		/// </summary>
		/// <param name="entity">the <see cref="EntityBase" /> to inspect</param>
		public static string GetInfluxFullName(this EntityBase entity)
		{
			var ids = new List<Guid>();

			var names = new List<string>();
			for (var current = entity;
				 current is not null;
				 current = current.GetAncestor())
			{
				// Stops at the first id seen twice, so a cycle in the ancestor chain cannot loop
				// forever.
				if (ids.Contains(current.Id))
					break;
				names.Add(current.Name);
				ids.Add(current.Id);
			}

			// Names are collected from the entity upward and reversed so the outermost comes
			// first, e.g. ["Pump", "Area", "Site"] becomes "Site > Area > Pump".
			names.Reverse();
			return String.Join(" > ", names);
		}

		/// <summary>
		/// Get the first entity of the given <paramref name="entity"/>.
		/// </summary>
		/// <param name="entity">The entity.</param>
		public static EntityBase GetAncestor(this EntityBase entity)
		{
			var root = entity.GetRoot();

			// A root that differs from the entity takes precedence over the mapping owner and
			// Parent, so any intermediate parents are skipped. A root that is not an EntityBase
			// yields null.
			if (root != null && root != entity)
			{
				return root as EntityBase;
			}

			if (entity is AttachedEntityMapping mapping)
				return mapping.OwnerEntity;

			return entity.Parent;
		}

		/// <summary>
		/// Determines whether the specified entity is an area or a station.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <returns><c>true</c> if the specified entity is area or station; otherwise, <c>false</c>.</returns>
		public static bool IsAreaOrStation(this IEntityBase entity)
		{
			// Station is matched by exact runtime type name here. A type derived from Station
			// under another name does not count.
			return entity is IArea || entity.GetType().Name == "Station";
		}

		/// <summary>
		/// Determines whether the specified entity is an equipment or a station.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <returns><c>true</c> if the specified entity is equipment or station; otherwise, <c>false</c>.</returns>
		public static bool IsEquipmentOrStation(this IEntityBase entity)
		{
			return entity is Equipment || entity is Station;
		}
	}
}
