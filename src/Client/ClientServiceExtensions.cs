/*
 * Lets a composer be registered for an entity type given as a generic argument, and returns the
 * service so calls can be chained.
 */
using FendaVia.Influx.Users;
using FendaVia.Http;
namespace FendaVia.Influx.Client
{
	public static class ClientServiceExtensions
	{
		public static IClientService RegisterComposer<TEntity>(this IClientService service, IClientEntityComposer composer)
			where TEntity : InfluxEntity
		{
			service.RegisterComposer(typeof(TEntity), composer);
			return service;
		}
	}
}
