/*
 * Stores a data source in an XML configuration and restores it from there, as a DataSource element
 * whose Type attribute holds the full type name. Subclasses add their own settings through the two
 * virtual hooks, which do nothing by default.
 */
using FendaVia.Em2s;
using System.Linq;
using System.Xml.Linq;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.DataSources.AreaDataSources
{
	public abstract class DataSource : Lordetro.Em2s.Application.TimeSeries.DataSource
	{
		public static void Serialize(DataSource dataSource, XElement configuration)
		{
			if (dataSource != null)
			{
				var element = new XElement("DataSource");
				element.AddAttribute("Type", dataSource.GetType().FullName);
				dataSource.SerializeConfiguration(element);
				configuration.Add(element);
			}
		}

		public static DataSource Deserialize(XElement configuration)
		{
			// Takes the first DataSource element at any depth; when there is none, null is
			// returned.
			var element = configuration.Descendants("DataSource").FirstOrDefault();
			if (element != null)
			{
				var typeName = (string)element.Attribute("Type");
				var dataSource = TypeLoaderHelper.CreateInstance<DataSource>(typeName);
				dataSource.DeserializeConfiguration(element);
				return dataSource;
			}

			return null;
		}

		protected virtual void SerializeConfiguration(XElement configuration)
		{
		}

		protected virtual void DeserializeConfiguration(XElement configuration)
		{

		}

		protected TypeMetadataBase GetEntityMetadata(IModelMetadata modelMetadata, string entityName)
		{
			// A short-name match outside FendaVia.Em2s wins only if it is unique. Otherwise an
			// exact full-name match is tried, and if both fail the method throws with the name as
			// message.
			var found = modelMetadata.Types.Where(t => t.Name == entityName && !t.FullName.StartsWith("FendaVia.Em2s")).ToList();
			if (found.Count == 1)
			{
				return found.First();
			}

			found = modelMetadata.Types.Where(t => t.FullName == entityName).ToList();
			if (found.Count == 1)
			{
				return found.First();
			}

			throw new System.InvalidOperationException(entityName);
		}
	}
}
