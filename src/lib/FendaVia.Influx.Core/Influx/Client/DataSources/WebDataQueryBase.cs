/*
 * Base for web queries: every query starts with a new TimeContext and an optional entity ID.
 */
using FendaVia.Em2s;
using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Client
{
	/// <summary>
	/// The serializer calls the static KnownTypes getter by name; the list is built on first use
	/// and then cached in knownTypes.
	/// </summary>
	[KnownType("get_KnownTypes")]
	public abstract class WebDataQueryBase
	{
		static Type[] knownTypes;

		public WebDataQueryBase()
		{
			TimeContext = new TimeContext();
		}

		#region Properties

		public TimeContext TimeContext { get; set; }

		public Guid? EntityId { get; set; }

		#endregion

		public void CheckNodeEntityIdNotNull()
		{
			if (!EntityId.HasValue)
			{
				throw new ArgumentNullException("NodeEntityId");
			}
		}

		static Type[] KnownTypes
		{
			get { return knownTypes ??= TypeLoaderHelper.GetKnownTypes(typeof(DataSource), typeof(WebDataQueryBase)); }
		}
	}


	public abstract class WebDataQuery<T> : WebDataQueryBase
	{
		public T DataSource { get; private set; }
	}
}
