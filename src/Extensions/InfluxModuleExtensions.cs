/*
 * Makes sure the current configuration version holds one settings entity of a given type, creating
 * it when it is missing. The type is looked up through the repository factory and metadata
 * services; if none is found, it is instantiated, named, added and saved. The default name is the
 * type's localizable display name, else its data contract name, else the plain type name.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Metadata;

namespace FendaVia.Influx
{
	/// <summary>
	/// Extensions intended to simplify <see cref="InfluxModule"/> use.
	/// </summary>
	public static class InfluxModuleExtensions
	{
		/// <summary>
		/// Creates missing singleton entity.
		/// </summary>
		/// <typeparam name="T">Type of singleton entity.</typeparam>
		/// <param name="configurationApplication">Configuration application.</param>
		public static void CreateSingletonEntityIfNeeded<T>(this IConfigurationApplication configurationApplication)
			where T : InfluxSettingsEntity
		{
			var configurationRepository =
				configurationApplication.GetService<IConfigurationRepositoriesFactory>().CreateConfigurationRepositoryFromCurrentVersion();

			var metadata = configurationApplication.GetService<IModelMetadata>();
			// SingleOrDefault throws if more than one entity of T already exists, so duplicates
			// fail the call rather than being ignored.
			var singletonEntity = configurationRepository.GetEntities<T>(metadata).SingleOrDefault();

			if (singletonEntity is null)
			{
				var timeZoneEntity = (InfluxSettingsEntity) typeof(T).Instantiate();
				timeZoneEntity.Name = GetDefaultEntityName(typeof(T));

				configurationRepository.Add(timeZoneEntity);
				// Changes are saved only when an entity was added.
				configurationRepository.SaveChanges();
			}
		}

		private static String GetDefaultEntityName(Type type)
		{
			var resourceAttribute = type.GetCustomAttribute<LocalizableDisplayNameAttribute>(true);
			// Blank or whitespace-only names are skipped, so the next source is tried.
			if (resourceAttribute is not null && !String.IsNullOrWhiteSpace(resourceAttribute.LocalizableDisplayName))
				return resourceAttribute.LocalizableDisplayName;

			var dataContractAttribute = type.GetCustomAttribute<DataContractAttribute>(true);
			if ((dataContractAttribute is not null) && !String.IsNullOrWhiteSpace(dataContractAttribute.Name))
				return dataContractAttribute.Name;

			// A type with neither attribute set is named after its class.
			return type.Name;
		}
	}
}
