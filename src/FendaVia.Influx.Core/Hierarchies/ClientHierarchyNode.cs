/*
 * Base serializable hierarchy node. It copies the node's id, name, order and child flag, and wraps
 * the node's additional time series in name order. Edit and import rights for each series are
 * checked against that series' ancestor. The KnownType list lets the data contract serializer
 * carry the related client node types.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Application.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Hierarchies
{
    /// <summary>
    /// KnownType lets a member declared as ClientHierarchyNode be serialized when it holds a
    /// ClientEntityHierarchyNode.
    /// </summary>
    [DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
    [KnownType(typeof(ClientEntityHierarchyNode))]
    [KnownType(typeof(ClientTimeSeriesHierarchyNode))]
    [KnownType(typeof(ClientIndicatorHierarchyNode))]
    public class ClientHierarchyNode
    {
        public ClientHierarchyNode(HierarchyNode node, IAuthorizationChecker authorizationChecker)
        {
            ValidationHelper.IsNotNull(node);
            ValidationHelper.IsNotNull(authorizationChecker);

            // This empty list is replaced at the end of the constructor; it is not appended to.
            TimeSeries = new List<ClientTimeSeriesHierarchyNode>();
            Id = node.Id;
            Name = node.Name;
            Order = node.Order;
            HasChildren = node.HasChildren;

            var nodeTimeSeries = new List<ClientTimeSeriesHierarchyNode>();
            // Additional series that do not derive from TimeSeriesBase are dropped by OfType
            // before sorting.
            foreach (var timeSeries in node.AdditionalTimeSeries.OfType<TimeSeriesBase>().OrderBy(e => e.Name))
            {
                var ancestor = timeSeries.GetAncestor();
                var canEdit = AuthorizationCheckerHelper.CanEditAndValidateTimeSeriesData(authorizationChecker, ancestor.Id);
                // The asynchronous check is blocked on synchronously, once per additional series.
                var canImport = authorizationChecker.IsGrantedAsync(PlatformHierarchicalPermissions.TimeSeriesManualDataEntry, new SecurableHierarchyNode(ancestor.Id)).ConfigureAwait(false).GetAwaiter().GetResult();
                nodeTimeSeries.Add(new ClientTimeSeriesHierarchyNode(timeSeries, canEdit, canImport));
            }

            TimeSeries = nodeTimeSeries;
        }

        /// <summary>
        /// Id is set only in constructors or subclasses; the data contract serializer can still
        /// assign it during deserialization.
        /// </summary>
        [DataMember]
        public Guid Id { get; protected set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int Order { get; set; }

        [DataMember]
        public bool HasChildren { get; set; }

        [DataMember]
        public List<ClientTimeSeriesHierarchyNode> TimeSeries { get; set; }
    }
}
