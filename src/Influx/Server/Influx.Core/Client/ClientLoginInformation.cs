namespace FendaVia.Influx.DataServices
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    using FendaVia.Influx.Security;

    /// <summary>
    /// Information about a user connected to the DAM.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public class ClientLoginInformation
    {
        /// <summary>
        /// Gets or sets the login name.
        /// </summary>
        [DataMember]
        public string LoginName { get; set; }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the email address.
        /// </summary>
        [DataMember]
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets the list of application roles for the user.
        /// </summary>
        [DataMember]
        public List<string> Roles { get; set; }

        /// <summary>
        /// Gets or sets the list of high level application claims for the user.
        /// </summary>
        [DataMember]
        public List<InfluxClaim> UserClaims { get; set; }

        /// <summary>
        /// Gets or sets the list of account group for the user.
        /// </summary>
        [DataMember]
        public string[] Groups { get; set; }

        /// <summary>Gets or sets the last logon date.</summary>
        [DataMember]
        public DateTime LastLogon { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        [DataMember]
        public string Password { get; set; }
    }
}
