/*
 * Reads the entity named by the query's EntityId and returns the requested properties as
 * display-name to text pairs. Each name in Properties is matched against the type metadata's data
 * member names, and its value is read from the entity and formatted with the current UI culture.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Metadata;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace FendaVia.Influx.Client;

public class EntityPropertiesDataSource : DataSource
{

    /// <summary>
    /// Constructor
    /// </summary>
    public EntityPropertiesDataSource()
    {
    }

    /// <summary>
    /// Gets or sets the properties
    /// </summary>
    public string[] Properties { get; set; }
    /// <summary>
    /// Lists information of the specified entity
    /// </summary>
    /// <param name="context">Context where execute the method</param>
    /// <param name="query">Input query.</param>
    /// <returns>List of information with its values, that can be rendered</returns>
    public Dictionary<string, string> GetData(IInfluxDataSourceContext context, WebDataQuery query)
    {
        query.CheckNodeEntityIdNotNull();
        var theEntity = context.EntityStore.GetEntity(query.EntityId.Value);

        var typeMetadata = context.GetService<IModelMetadata>().GetTypeMetadata(theEntity.GetType());

        var resultDictionary = new Dictionary<string, string>();
        // A null Properties array yields an empty dictionary, and two entries sharing a display
        // name make Dictionary.Add throw.
        if (this.Properties != null)
        {
            foreach (var propertyName in this.Properties)
            {
                // Names compare ordinally and case-sensitively, and metadata entries without a
                // data member name never match; zero or several matches go to SingleOrException
                // with "Invalid property name".
                var property = typeMetadata.Properties.Where(e => !string.IsNullOrEmpty(e.DataMemberName)).Where(e => e.DataMemberName.Equals(propertyName, StringComparison.InvariantCulture)).SingleOrException("Invalid property name");
                string value = string.Empty;
                object objValue = property.GetValue(theEntity);
                // A null value still gets an entry, as an empty string; enums are shown by their
                // display value.
                if (objValue != null)
                {
                    if (objValue.GetType().IsEnum)
                        objValue = ((Enum)objValue).GetDisplayValue();
                    value = string.Format(CultureInfo.CurrentUICulture, "{0}", objValue);
                }
                resultDictionary.Add(property.DisplayName, value);
            }
        }

        return resultDictionary;
    }

}
