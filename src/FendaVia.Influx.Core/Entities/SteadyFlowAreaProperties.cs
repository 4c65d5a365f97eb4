/*
 * Attaches steady flow settings to an area: an enable flag, an impervious surface value and two
 * lists of diagnostic models, one for addition and one for subtraction. The lists live in private
 * entity collections that are persisted and serialized, and public IList views expose their
 * contents. Validation requires at least one model whenever computation is enabled.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Configuration for steady flow calculation.
    /// </summary>
    [DataContract(Namespace = Consts.NamespaceUriV1)]
    [LocalizableDisplayName(typeof(EntitiesResources), "SteadyFlowAreaProperties")]
    public class SteadyFlowAreaProperties : AttachedProperty<IArea>, IContextualValidatableObject
    {
        public SteadyFlowAreaProperties()
        {
            // Both collections are created here so the public list views have something to return
            // on a new instance.
            SteadyFlowDiagModelAddCollection = new EntityCollection<SteadyFlowDiagnosticModel>();
            SteadyFlowDiagModelSubCollection = new EntityCollection<SteadyFlowDiagnosticModel>();
        }

        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "EnableComputation")]
        [Required]
        [DataMember]
        public bool Enable { get; set; }

        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "ImperviousSurface")]
        [Required]
        [DataMember]
        public double ImperviousSurface { get; set; }

        /// Hydraulic models used for steady flow calculation by addition.
        [DataMember(Name = "SteadyFlowDiagModelAdd")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "SteadyFlowDiagModelAdd")]
        private EntityCollection<SteadyFlowDiagnosticModel> SteadyFlowDiagModelAddCollection { get; set; }

        /// Hydraulic models used for steady flow calculation by soustraction.
        [DataMember(Name = "SteadyFlowDiagModelSub")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "SteadyFlowDiagModelSub")]
        private EntityCollection<SteadyFlowDiagnosticModel> SteadyFlowDiagModelSubCollection { get; set; }

        /// Hydraulic models used for steady flow calculation by addition.
        public IList<SteadyFlowDiagnosticModel> SteadyFlowDiagModelAdd
        {
            get { return this.SteadyFlowDiagModelAddCollection.Collection; }
        }

        /// Hydraulic models used for steady flow calculation by soustraction.
        public IList<SteadyFlowDiagnosticModel> SteadyFlowDiagModelSub
        {
            get { return this.SteadyFlowDiagModelSubCollection.Collection; }
        }

        public void Validate(IObjectValidationContext context)
        {
            ValidationHelper.IsNotNull(context);

            // An error is added only when computation is enabled and both lists are empty; one
            // model in either list is enough, and a disabled area never fails this check.
            if (Enable && this.SteadyFlowDiagModelAddCollection.Any() == false && this.SteadyFlowDiagModelSubCollection.Any() == false)
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, EntitiesResources.ECPModelRequired));
            }
        }
    }
}
