/*
 * Reads EntityModel.config from the data directory and merges its static parameter definitions
 * into the ExtendedStaticParameters attachment of entities of each configured type. A missing
 * file, or a null or empty parameter list, does nothing. An unknown parameter is added once its
 * type name parses and its value fits that type. A known parameter takes the new configured value
 * only if its current value still equals its default.
 */
using System.IO;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.ApplicationConfiguration;
using FendaVia.Influx.Entities;
using StaticParameterConfiguration = FendaVia.Influx.ApplicationConfiguration.StaticParameterConfiguration;

namespace FendaVia.Influx.AutoConfigurators;

/// <summary>
/// Extended properties auto configurator
/// This Implementation allow to add Extended parameters using a configuration file as input.
/// </summary>
public sealed class ExtendedPropertiesAutoConfigurator : IConfigurationVersionAutoConfigurator
{
    /// <summary>
    /// Configures the specified configuration version set.
    /// </summary>
    /// <param name="context">The context.</param>
    public void Configure(IAutoConfigurationVersionContext context)
    {
        InitializeAttachedProperties(context);
    }

    /// <summary>
    /// Updates the extensible parameters.
    /// </summary>
    /// <param name="entity">The entity.</param>
    /// <param name="staticParameters">The static parameters.</param>
    /// <param name="autoConfigurationVersionContext">The auto configuration version context</param>
    /// <exception cref="System.NotSupportedException">EntityModel.config contains a wrong parameter type : '" + parameterToAdd.Type + "'</exception>
    /// <exception cref="InvalidCastException">EntityModel.config contains a wrong parameter value for type '{staticParameterType}' : '{parameterToAdd.Value}'</exception>
    private static void UpdateExtensibleParameters(EntityBase entity, List<StaticParameterConfiguration> staticParameters,
        IAutoConfigurationVersionContext autoConfigurationVersionContext)
    {
        // Entities without the attachment are skipped and are not passed to UpdateEntity.
        var extension = entity.AttachedProperty<ExtendedStaticParameters>();

        if (extension == null)
        {
            return;
        }

        foreach (var parameterToAdd in staticParameters)
        {
            // Parameters are matched by name; the first match is used.
            var alreadyRegisteredParameterInDataBase = extension.Parameters.FirstOrDefault(parameter => parameter.Name == parameterToAdd.Name);
            if (alreadyRegisteredParameterInDataBase == null)
            {
                // Enum.TryParse is case-sensitive here and also accepts numeric strings.
                if (Enum.TryParse(parameterToAdd.Type, out StaticParameterType staticParameterType))
                {
                    var newStaticParameter = new StaticParameter(parameterToAdd.Name, staticParameterType, parameterToAdd.Value);

                    if (newStaticParameter.IsWellTyped())
                    {
                        extension.Parameters.Add(newStaticParameter);
                    }
                    else
                    {
                        // Throwing ends the loop: parameters already added to this entity stay in
                        // the attachment, but the entity is never passed to UpdateEntity.
                        throw new InvalidCastException($"[Extended Properties] EntityModel.config contains a wrong parameter value for type '{staticParameterType}' : '{parameterToAdd.Value}'");
                    }
                }
                else
                {
                    throw new NotSupportedException("[Extended Properties] EntityModel.config contains a wrong parameter type : '" + parameterToAdd.Type + "'");
                }
            }
            else
            {
                // Update the default value when the parameter default value has changed
                if (alreadyRegisteredParameterInDataBase.DefaultValue == alreadyRegisteredParameterInDataBase.Value)
                {
                    // Example: default "10", value "10", config "20" gives both "20"; value "15"
                    // with default "10" keeps the user's 15 and leaves the default at "10".
                    alreadyRegisteredParameterInDataBase.DefaultValue = parameterToAdd.Value;
                    alreadyRegisteredParameterInDataBase.Value = parameterToAdd.Value;
                }
            }
        }

        // Called once per entity after every parameter is processed, even when nothing changed.
        autoConfigurationVersionContext.UpdateEntity(entity);
    }

    private static void InitializeAttachedProperties(IAutoConfigurationVersionContext autoConfigurationVersionContext)
    {
        var modelFolder = InfluxEnvironment.DataDirectory;
        var configPath = Path.Combine(modelFolder, "EntityModel.config");

        if (File.Exists(configPath))
        {
            var entityModelConfiguration = EntityModelConfiguration.LoadFromFile(configPath);

            // The null-conditional operators plus the length test skip a null configuration, a
            // null array and an empty array alike.
            if (entityModelConfiguration?.StaticParameters?.Length > 0)
            {
                // Grouping by entity type builds each type's parameter list once and applies it to
                // every entity that GetAll returns for that type key.
                foreach (var grouping in entityModelConfiguration.StaticParameters.GroupBy(x => x.EntityType))
                {
                    var parameters = grouping.Select(x => x.StaticParameter).ToList();
                    foreach (var entity in autoConfigurationVersionContext.Entities.GetAll(grouping.Key))
                    {
                        UpdateExtensibleParameters(entity, parameters, autoConfigurationVersionContext);
                    }
                }
            }
        }
    }
}
