/*
 * Describes a sewer profile as an ordered list of link names from a network model, together with
 * level meters and a ground-display flag. The model is held through a private entity reference
 * that is persisted and serialized, and it is exposed as Model. Basic validation checks that the
 * model is a sewer model. Version-context validation walks the named links in order, reports
 * missing links, missing nodes and breaks in the chain, and passes the resulting node and link
 * sequence to the model for its own checks.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Class describing entity Sewer.
    /// </summary>
    [DataContract(Namespace = Consts.NamespaceUriV1)]
    [LocalizableDisplayName(typeof(EntitiesResources), "Sewer")]
    public class Sewer : InfluxEntity
    {
        public Sewer()
        {
            // All three members are created here, so Model, LevelMeters and LinkNames can be used
            // without null checks on a newly constructed sewer.
            ModelReference = new EntityReference<NetworkModel>();
            LevelMeters = new List<SewerLevelmeter>();
            LinkNames = new List<string>();
        }

        /// <summary>
        /// Network model assiciate to sewer.
        /// </summary>
        public NetworkModel Model
        {
            get => ModelReference.Instance;
            set => ModelReference.Instance = value;
        }

        /// <summary>
        /// The property describes if the profile section displays the graph for the ground level.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "DisplayGround")]
        public bool DisplayGround { get; set; }

        /// <summary>
        /// Liste des instruments de mesures du niveau d'eau.
        /// The property describes collection of level meters for the section.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "LevelMeters")]
        public List<SewerLevelmeter> LevelMeters { get; set; }

        /// <summary>
        /// Liste des drains du modèle associé pour le reaseau.
        /// The property describes links of the associate network model.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Links")]
        public List<string> LinkNames { get; set; }

        [DataMember(Name = "Model")]
        [ConfigurationPersistable]
        [RequiredEntityReference]
        [LocalizableDisplayName(typeof(EntitiesResources), "Model")]
        private EntityReference<NetworkModel> ModelReference { get; set; }

        /// <param name="errors">Should never be null.</param>
        protected override void OnValidate(ICollection<ObjectValidationError> errors)
        {
            base.OnValidate(errors);

            // A null model raises nothing here; only a model that is set and does not implement
            // ISewerModel produces an error.
            if (Model != null && !(Model is ISewerModel))
            {
                errors.Add(new ObjectValidationError(ObjectValidationErrorType.Error,
                    EntitiesResources.InvalidSewerModel.FormatCurrentCulture(Model.Name)));
            }
        }

        /// <summary>
        /// Méthode de validation du contexte.
        /// </summary>
        /// <param name="entities">Liste des entités à valider.</param>
        /// <param name="errors">Collection des erreurs de validation.</param>
        protected override void OnValidateVersionContext(ReadOnlyCollection<IEntityBase> entities, ICollection<ObjectValidationError> errors)
        {
            base.OnValidateVersionContext(entities, errors);

            // Candidate links are the entities whose parent is the sewer's model; with no model
            // this list is empty and every listed name is reported as not found.
            IEntityBase[] networkEntities = entities.Where(e => Model != null && e.ParentId == Model.Id).ToArray();

            NetworkLink[] allLinks = networkEntities.OfType<NetworkLink>().ToArray();

            List<IEntityBase> links = new List<IEntityBase>();

            // Downstream node of the last link processed, used to check that each next link starts
            // where the previous one ended.
            NetworkNode lastDownStream = null;

            foreach (var linkName in LinkNames)
            {
                bool linkValide = true;
                // Lookup is by exact, case-sensitive name; SingleOrDefault throws if two links of
                // the model share the name.
                NetworkLink link = allLinks.SingleOrDefault(e => e.Name == linkName);

                if (link == null)
                {
                    errors.Add(new ObjectValidationError(ObjectValidationErrorType.Warning,
                        EntitiesResources.LinkNotFound.FormatCurrentCulture(linkName)));
                    linkValide = false;
                    // A missing link adds nothing and leaves lastDownStream unchanged, so the next
                    // link is checked against the link before the missing one.
                    continue;
                }

                NetworkNode upStream = link.UpstreamNode;
                NetworkNode downStream = link.DownstreamNode;

                if (upStream == null)
                {
                    errors.Add(new ObjectValidationError(ObjectValidationErrorType.Warning,
                        EntitiesResources.NodeNotFound.FormatCurrentCulture(EntitiesResources.UpstreamNode,
                            link.Name)));
                    linkValide = false;
                }
                else
                {
                    // Example: with links A (N1 to N2) then B (N2 to N3) the list becomes N1, N2,
                    // A, N2, N3, B; if B started at N5 instead, N5 is left out, a discontinuity
                    // warning is raised and B itself is not added.
                    if (lastDownStream != null && lastDownStream.Id != upStream.Id)
                    {
                        errors.Add(new ObjectValidationError(ObjectValidationErrorType.Warning,
                            EntitiesResources.LinkDiscontinuity.FormatCurrentCulture(link.Name, upStream.Name,
                                downStream?.Name)));
                        linkValide = false;
                    }
                    else
                    {
                        links.Add(upStream);
                    }
                }

                if (downStream == null)
                {
                    errors.Add(new ObjectValidationError(ObjectValidationErrorType.Warning,
                        EntitiesResources.NodeNotFound.FormatCurrentCulture(EntitiesResources.DownstreamNode,
                            link.Name)));
                    linkValide = false;
                }
                else
                {
                    // Any downstream node that exists is added and becomes the reference for the
                    // next link, even when this link broke the chain.
                    lastDownStream = downStream;
                    links.Add(downStream);
                }

                // A link is added only after its nodes, and only when both nodes exist and the
                // link continues the chain.
                if (linkValide)
                {
                    links.Add(link);
                }
            }

            // The model receives the ordered mix of nodes and links. A model that does not
            // implement ISewerModel skips this step, because OnValidate has already reported it.
            if (Model != null && Model is ISewerModel)
            {
                ((ISewerModel) Model).ValidateSewerConfiguration(links.ToArray(), errors);
            }
        }
    }
}
