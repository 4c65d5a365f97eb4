namespace FendaVia.Influx {
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;

    /// <summary>
    /// A publication repository on a file transfer server (FTP, SFTP): the server address (the directory the zipped
    /// publication is uploaded to) and the account.
    /// </summary>
    [DataContract(Name="FileTransferProtocolRepository", Namespace="http://schemas.fendavia.com/influx/1.0.0")]
    public abstract class FileTransferProtocolRepository : PublicationRepository {
        /// <summary>
        /// Gets or sets the address of the server's directory (e.g. ftp://server/publications/).
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "Address")]
        public string Address {
            get;
            set;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "UserName")]
        public string UserName {
            get;
            set;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "Password")]
        public string Password {
            get;
            set;
        }
    }
}
