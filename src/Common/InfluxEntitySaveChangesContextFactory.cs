using System;
using Microsoft.Extensions.Caching.Memory;
using FendaVia.Influx;
using Microsoft.Extensions.Options;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx
{
	/// <summary>
	///   Factory for <see cref="IInfluxEntitySaveChangesContext" /> instances based on <see cref="IEntitySavingContext" />
	/// </summary>
	public class InfluxEntitySaveChangesContextFactory : IInfluxEntitySaveChangesContextFactory
	{
		/// <summary>
		///   Constructor
		/// </summary>
		public InfluxEntitySaveChangesContextFactory()
		{
			// Create the memory cache
			this.memoryCache = new MemoryCache(new MemoryCacheOptions());
		}

		/// <summary>
		///   Retrieves a context for the given <see cref="IEntitySavingContext" /> or creates it if it does not exist yet
		/// </summary>
		public IInfluxEntitySaveChangesContext GetContext(IEntitySavingContext context)
		{
			// Using a lock statement is not really efficient, but it's simple.

			lock (this.sync)
			{
				// The key is the IEntitySavingContext instance, so each saving context shares one
				// wrapper while it stays cached. The check and the insert both sit inside the
				// lock, so two threads cannot create separate wrappers for one key.
				if (this.memoryCache.TryGetValue(context, out IInfluxEntitySaveChangesContext entitySaveChangesContext))
				{
					return entitySaveChangesContext;
				}

				entitySaveChangesContext = new InfluxEntitySaveChangesContext(context);

				// Sliding expiration: the entry is evicted after 2 minutes without a lookup. The
				// next call then builds a new context and does not reuse the old one.
				var entryOptions = new MemoryCacheEntryOptions()
					.SetSlidingExpiration(this.cacheDuration);

				this.memoryCache.Set(context, entitySaveChangesContext, entryOptions);

				return entitySaveChangesContext;
			}
		}

		private readonly IMemoryCache memoryCache;

		private TimeSpan cacheDuration = TimeSpan.FromMinutes(2);

		private readonly object sync = new object();
	}
}
