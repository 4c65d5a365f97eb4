/*
 * Adds a Send switch to a user message body, and validation requires non-blank body text only
 * while Send is on.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;

namespace FendaVia.Influx
{
    [LocalizableDisplayName(typeof(SystemResources), "AlertMessageBody")]
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public class AlertMessageBody : UserMessageBody, IContextualValidatableObject
    {
        #region Datamembers

        /// <summary>
        /// Alert checks this before building a start or stop message; when false, no notification
        /// goes out for that transition.
        /// </summary>
        [DataMember]
        [ConfigurationPersistableAttribute]
        [LocalizableDisplayName(typeof(SystemResources), "Send")]
        public bool Send { get; set; }

        #endregion Datamembers 

        public AlertMessageBody()
        {

        }

        public override void Validate(IObjectValidationContext context)
        {
            base.Validate(context);

            // A body that will not be sent may stay empty; text made only of whitespace counts as
            // missing.
            if (Send && string.IsNullOrWhiteSpace(Body))
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, SystemResources.TextIsRequired));
            }
        }
    }
}
