using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client.UIElements.Entities;

namespace FendaVia.Influx.Client
{
	/// <summary>
	/// Extension methods to IUIElementContent.
	/// </summary>
	public static class UIElementContentExtensions
	{
		/// <summary>
		/// Convenience method adding a chart to the specified section.
		/// </summary>
		/// <param name="section">The section to add the chart.</param>
		/// <returns>The chart created.</returns>
		public static Chart CreateChart(this IUIElementContent section)
		{
			// The new element shares the section's composition context.
			var content = new Chart(section.Context);
			// Replaces any content already in the section, since a section holds a single element.
			section.Content = content;
			return content;
		}

		/// <summary>
		/// Convenience method adding a stack panel to the specified section.
		/// </summary>
		/// <param name="section">The section to add the stack panel.</param>
		/// <returns>The stack panel created.</returns>
		public static StackPanel CreateStackPanel(this IUIElementContent section)
		{
			// Like the other helpers, this overwrites the section's previous content.
			var content = new StackPanel(section.Context);
			section.Content = content;
			return content;
		}

		/// <summary>
		/// Convenience method adding an entities widget to the specified section.
		/// </summary>
		/// <param name="section">The section to add the entities widget.</param>
		/// <param name="parent">The entity parent</param>
		/// <param name="entities">The entities</param>
		/// <returns>The entities widget created.</returns>
		public static EntitiesWidget CreateEntitiesWidget(this IUIElementContent section, EntityBase parent, System.Collections.Generic.IEnumerable<EntityBase> entities)
		{
			// The parent and entities are passed through to the widget unchanged.
			var content = new EntitiesWidget(section.Context, parent, entities);
			section.Content = content;
			return content;
		}

		/// <summary>
		/// Convenience method adding a text list widget to the specified section.
		/// </summary>
		/// <param name="section">The section to add the text list widget.</param>
		/// <param name="sources">Time series for the values that should be displayed</param>
		/// <returns>The text list widget created.</returns>
		public static TextListWidget CreateTextListWidget(this IUIElementContent section, System.Collections.Generic.IList<ScalarTimeSeries> sources)
		{
			// The sources list is handed to the widget as given.
			var content = new TextListWidget(section.Context, sources);
			section.Content = content;
			return content;
		}

		/// <summary>
		/// Same pattern as the other helpers: builds the widget with the section's context and
		/// replaces the section's content.
		/// </summary>
		public static IndicatorListWidget CreateIndicatorListWidget(this IUIElementContent section, System.Guid entityId, System.Collections.Generic.IList<IndicatorWidgetProperty> indicatorProperties)
		{
			var content = new IndicatorListWidget(section.Context, entityId, indicatorProperties);
			section.Content = content;
			return content;
		}
	}

	/// <summary>
	/// Object representing a section in EntityDetails view.
	/// </summary>
	public class EntityDetailsSection : UIElementWithContext, IUIElementContent
	{
		/// <summary>
		/// EntityDetails.CreateNewSection reads Order to place later sections after this one; id
		/// defaults to 0 when not given.
		/// </summary>
		public EntityDetailsSection(IClientCompositionContext context, int order, string title, int id = 0) : base(context)
		{
			Title = title;
			Order = order;
			Id = id;
		}

		/// <summary>
		/// The section's id.
		/// </summary>
		public int Id { get; set; }

		/// <summary>
		/// The section's title.
		/// </summary>
		public string Title { get; set; }

		/// <summary>
		/// The order in the sections collection.
		/// </summary>
		public int Order { get; set; }

		/// <summary>
		///  The content to display.
		/// </summary>
		public UIElement Content { get; set; }
	}
}
