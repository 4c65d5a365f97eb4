using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Client
{
	/// <summary>
	/// Object representing the content of section in EntityDetails view.
	/// </summary>
	public class EntityDetails : UIElementWithContext, IUIElementContainer
	{
		public EntityDetails(IClientCompositionContext context) : base(context)
		{
			MainChart = new Chart(context);
			EntityInfo = new ClientEntity(context.Entity);

			// Sections
			Sections = new Collection<EntityDetailsSection>();
			// The general properties section is created first, with order 1 and id 1, and holds
			// the main chart.
			CreateNewSection(ClientResourcesUI.GeneralPropertiesTabName, 1).Content = MainChart;
		}

		/// <summary>
		/// The information about the entity displayed by the view.
		/// </summary>
		public ClientEntity EntityInfo { get; set; }

		/// <summary>
		/// The collection of sections displayed by the view.
		/// </summary>
		public Collection<EntityDetailsSection> Sections { get; set; }

		/// <summary>
		/// Gets the chart displayed in the main part of the view.
		/// </summary>
		[JsonIgnore()]
		public Chart MainChart { get; set; }

		#region IUIElementContainer

		/// <summary>
		/// Exposes the sections as the container's children; each read returns a new array.
		/// </summary>
		UIElement[] IUIElementContainer.Children
		{
			get { return this.Sections.ToArray(); }
		}

		#endregion

		/// <summary>
		/// Adds a new section
		/// </summary>
		/// <param name="title">Title to associate to section</param>
		/// <returns>the new section created.</returns>
		public EntityDetailsSection CreateNewSection(string title, int id = 0)
		{
			// An empty collection starts at order 1.
			var order = 1;
			if (Sections.Count > 0)
			{
				// New sections go after the current maximum order with a gap of ten, e.g. orders 1
				// and 11 give 21.
				order = Sections.Max(s => s.Order) + 10;
			}

			return CreateNewSection(order, title, id);
		}

		/// <summary>
		/// Uses the given order as is; it is not checked against existing sections.
		/// </summary>
		public EntityDetailsSection CreateNewSection(int order, string title, int id = 0)
		{
			var section = new EntityDetailsSection(this.Context, order, title, id);
			Sections.Add(section);
			return section;
		}
	}
}
