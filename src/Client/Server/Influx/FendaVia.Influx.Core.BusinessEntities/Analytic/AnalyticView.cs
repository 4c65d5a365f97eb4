using FendaVia.Influx.SpecializedRepositories;
using FendaVia.Em2s;
using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Analytic
{
    /// <summary>
    /// Class used to display analytic view in derouling grid.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public class AnalyticView
    {
        /// <summary>
        /// Gets or sets the identifier for this view.
        /// </summary>
        /// <value>The identifier for this view. </value>
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the view.
        /// </summary>
        /// <value>The name of the view.</value>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description of the analytic view.
        /// </summary>
        /// <value>The description of the view.</value>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the content of the analytic view.
        /// </summary>
        /// <value>The content of the view.</value>
        [DataMember]
        public string Content { get; set; }

        /// <summary>
        /// Builds the grid view from a stored versioned item, copying its identity and text fields;
        /// SerializedConfiguration becomes Content as is.
        /// </summary>
        public static AnalyticView CreateFromVersionedStringItem(VersionedStringItem item)
        {
            // The initializer below reads every member of item, so a null item must be stopped
            // here.
            ValidationHelper.IsNotNull(item);

            return new AnalyticView()
            {
                Id = item.Id,
                Name = item.Name,
                Description = item.Description,
                Content = item.SerializedConfiguration
            };
        }
    }
}
