/*
 * Describes one entry of the main menu: its id, localized title and description, order, icon,
 * roles, target view or link, and parent. Title and Description read the current value of the held
 * LocalizableString on every access. CreateFromView makes a view entry whose id equals the view
 * id. CloneWithoutChildren copies an item through the private copy constructor.
 */
namespace FendaVia.Influx.Client
{
    using FendaVia.Em2s;
    using System;

    public class MainMenuItem
    {
        private readonly LocalizableString title;
        private readonly LocalizableString description;

        public MainMenuItem(
            Guid id,
            LocalizableString title,
            LocalizableString description)
        {
            this.Id = id;

            this.title = title;
            this.description = description;
        }

        /// <summary>
        /// Roles, LocalizableTitle, Children and RestrictedToProfiles are not copied and stay null
        /// on the copy. The two localizable strings are shared with the source item rather than
        /// duplicated.
        /// </summary>
        private MainMenuItem(MainMenuItem item)
        {
            this.Id = item.Id;

            this.title = item.title;
            this.description = item.description;

            this.Order = item.Order;
            this.IconName = item.IconName;
            this.ViewId = item.ViewId;
            this.RouterLink = item.RouterLink;
            this.ExternalUrl = item.ExternalUrl;
            this.ParentId = item.ParentId;
        }

        public Guid Id { get; set; }

        public string Title
        {
            get { return this.title.Value; }
        }

        public LocalizableTextItem[] LocalizableTitle { get; set; }

        public string Description
        {
            get { return this.description.Value; }
        }

        public int Order { get; set; }

        public string IconName { get; set; }

        public string[] Roles { get; set; }

        public Guid? ViewId { get; set; }

        public string RouterLink { get; set; }

        public string ExternalUrl { get; set; }

        public MainMenuItem[] Children { get; set; }

        public Guid? ParentId { get; set; }
        public string RestrictedToProfiles { get; set; }

        public static MainMenuItem CreateFromView(
            LocalizableString title,
            LocalizableString description,
            string iconName,
            Guid viewId)
        {
            // Id and ViewId receive the same Guid, so a view entry carries its view's id as its
            // own.
            return new MainMenuItem(viewId, title, description)
            {
                IconName = iconName,
                ViewId = viewId
            };
        }

        public MainMenuItem CloneWithoutChildren()
        {
            return new MainMenuItem(this);
        }
    }
}
