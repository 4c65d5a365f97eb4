using System;
using FendaVia.Em2s;

namespace FendaVia.Influx.Client
{
	public class ViewDefinition
	{
		public ViewDefinition(Guid id, LocalizableString title, LocalizableString description, string iconName, string viewContent)
		{
			Id = id;
			// The menu item is built from the same id, so the view and its menu entry share
			// identity.
			MenuItem = MainMenuItem.CreateFromView(title, description, iconName, id);
			ViewContent = viewContent;
		}
		/// <summary>
		/// The unique identifier of the view.
		/// </summary>
		public Guid Id { get; }

		/// <summary>
		/// The main menu item
		/// </summary>
		public MainMenuItem MenuItem { get; }

		/// <summary>
		/// The view content.
		/// </summary>
		public string ViewContent { get; set; }

		/// <summary>
		/// The roles a client and the user with these roles should have access to the view.
		/// </summary>
		public string[] Roles
		{
			// Roles are stored only on the menu item; this property forwards reads and writes so
			// both stay in sync.
			get
			{
				return MenuItem.Roles;
			}
			set
			{
				MenuItem.Roles = value;
			}
		}
	}
}
