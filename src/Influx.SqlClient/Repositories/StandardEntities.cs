/*
 * Entity for a stored document: name, description, type text and raw content bytes, keyed by a
 * Guid and linked to a site through SiteId.
 */
using System;

namespace FendaVia.Influx.SpecializedRepositories
{
    /// <summary>
    /// Représente un document
    /// </summary>
    public class DocumentDatabase
    {
        public Guid Id { get; set; }

        #region Name

        public string Name { get; set; }

        #endregion

        #region Description

        public string Description { get; set; }

        #endregion

        #region DocumentType

        public string DocumentType { get; set; }

        #endregion

        #region DocumentContent

        /// <summary>
        /// Loading a row brings the whole content into memory as one byte array.
        /// </summary>
        public byte[] DocumentContent { get; set; }

        #endregion

        #region SiteId 

        public int SiteId { get; set; }

        #endregion
    }
}
