using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Events;

namespace FendaVia.Influx
{
	/// <summary>
	///   Attached property which contains the event types that will be displayed on an area
	/// </summary>
	[DataContract(Namespace = Consts.DataContractNamespace)]
	[LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.EventAreaWorkflowOptions))]
	public class EventAreaWorkflowOptions : AttachedProperty<IArea>
	{
		/// <summary>
		///   Initializes a new instance of <see cref="EventAreaWorkflowOptions" />
		/// </summary>
		public EventAreaWorkflowOptions()
		{
			// Starts empty rather than null for instances created in code. DataContractSerializer
			// does not run constructors, so deserialized instances depend on the payload.
			Elements = new Collection<EventAreaWorkflowOptionsElement>();
		}

		/// <summary>
		///   Gets or sets all the elements of the overriden settings
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.OverridenSettings))]
		public Collection<EventAreaWorkflowOptionsElement> Elements { get; set; }
	}

	/// <summary>
	///   Extra light configuration element to describe a displayed event type
	/// </summary>
	[DataContract(Namespace = Consts.DataContractNamespace)]
	[LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.EventAreaWorkflowOptionsElement))]
	public class EventAreaWorkflowOptionsElement
	{
		/// <summary>
		///   Constructor
		/// </summary>
		public EventAreaWorkflowOptionsElement()
		{
			// Both members are created up front so that the EventType getter and setter do not
			// dereference a null reference on a new element.
			EventTypeReference = new EntityReference<EventType>();
			WorkflowSettings = new EventWorkflowSettings();
		}

		/// <summary>
		///   Gets or sets the workflow settings used to color event levels
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.EventWorkflowSettings))]
		[Required]
		public EventWorkflowSettings WorkflowSettings { get; set; }

		/// <summary>
		///   EventType Reference to event type
		/// </summary>
		public EventType EventType
		{
			// EventType itself is not a data member. It is persisted only through
			// EventTypeReference.
			get { return EventTypeReference.Instance; }

			// Writes through to the reference, which is the only state that gets serialized.
			set { EventTypeReference.Instance = value; }
		}

		/// <summary>
		///   Gets or sets the reference to an EventType
		/// </summary>
		[DataMember(Name = "EventType")]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.EventType))]
		private EntityReference<EventType> EventTypeReference { get; set; }
	}
}
