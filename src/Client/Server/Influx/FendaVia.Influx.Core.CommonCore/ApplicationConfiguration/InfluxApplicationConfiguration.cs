using System;
using System.Linq;
using FendaVia.Em2s;

namespace FendaVia.Influx.ApplicationConfiguration
{
    /// <summary>
    /// The application configurationi class.
    /// </summary>
    public class InfluxApplicationConfiguration : EntityApplicationConfigurationBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InfluxApplicationConfiguration"/> class.
        /// </summary>
        public InfluxApplicationConfiguration()
        {
            // Every section is created here because most of them have private setters. Callers get
            // these instances and fill them in place; they cannot replace them.
            Name = "Influx";
            DataDirectory = "Data";
            HttpProxy = new InfluxHttpProxyConfiguration();
            Sms = new InfluxSmsConfiguration();
            Smtp = new InfluxSmtpConfiguration();
            WebHost = new InfluxWebHostConfiguration();
            Culture = new InfluxCultureConfiguration();
            Authorization = new InfluxAuthorizationConfiguration();
            IdentityServer = new InfluxIdentityServerConfiguration();
            Purge = new InfluxPurgeConfiguration();
            // An empty array rather than null lets a default instance be enumerated without a null
            // check. The setter is public, so a later assignment can still replace it.
            Modules = new InfluxModuleConfiguration[0];
            // ConfigurationInstance, ExecutionInstance and SimulationInstance get separate
            // objects, one per ApplicationInstanceMode. A shared instance would make a change to
            // one mode show up in the others.
            ConfigurationInstance = new InfluxApplicationInstanceConfiguration();
            ExecutionInstance = new InfluxApplicationInstanceConfiguration();
            SimulationInstance = new InfluxApplicationInstanceConfiguration();
            Cache = new InfluxCacheConfiguration();
        }

        /// <summary>
        /// Gets or sets the name of the application.
        /// </summary>
        /// <value>The name of the application.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the data directory.
        /// </summary>
        /// <value>The data directory.</value>
        public string DataDirectory { get; set; }

        /// <summary>
        /// Gets or sets the executing directory.
        /// </summary>
        /// <value>The executing directory.</value>
        public string ExecutingDirectory { get; set; }

        /// <summary>
        /// Gets authorization configuration.
        /// </summary>
        /// <value>The authorization configuration information.</value>
        public InfluxAuthorizationConfiguration Authorization
        {
            // Only the constructor assigns this, so it is never null on an instance built through
            // it.
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the expected modules in the application.
        /// </summary>
        /// <value>The expected modules in the application.</value>
        public InfluxModuleConfiguration[] Modules { get; set; }

        /// <summary>
        /// Gets the http proxy configuration.
        /// </summary>
        /// <value>The http proxy configuration.</value>
        public InfluxHttpProxyConfiguration HttpProxy { get; private set; }

        /// <summary>
        /// Gets the smtp configuration.
        /// </summary>
        /// <value>The smtp configuration.</value>
        public InfluxSmtpConfiguration Smtp { get; private set; }

        /// <summary>
        /// Gets the sms configuration.
        /// </summary>
        /// <value>The sms configuration.</value>
        public InfluxSmsConfiguration Sms { get; private set; }

        /// <summary>
        /// Gets the culture configuration.
        /// </summary>
        /// <value>The culture configuration.</value>
        public InfluxCultureConfiguration Culture { get; private set; }

        /// <summary>
        /// Gets the web host configuration.
        /// </summary>
        /// <value>The web host configuration.</value>
        public InfluxWebHostConfiguration WebHost { get; private set; }

        /// <summary>
        /// Gets the identity server configuration.
        /// </summary>
        /// <value>The identity server configuration.</value>
        public InfluxIdentityServerConfiguration IdentityServer { get; private set; }

        /// <summary>
        /// Gets the purge configuration.
        /// </summary>
        /// <value>The configuration.</value>
        public InfluxPurgeConfiguration Purge { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether to disable the web services host.
        /// </summary>
        /// <value><c>true</c> the web services host will be disable; <c>false</c> the web services host will be enabled.</value>
        public bool DisableWebServicesHost { get; set; }

        /// <summary>
        /// Gets the configuration instance.
        /// </summary>
        /// <value>The configuration instance.</value>
        public InfluxApplicationInstanceConfiguration ConfigurationInstance { get; private set; }

        /// <summary>
        /// Gets the execution instance.
        /// </summary>
        /// <value>The execution instance.</value>
        public InfluxApplicationInstanceConfiguration ExecutionInstance { get; private set; }

        /// <summary>
        /// Gets the simulation instance.
        /// </summary>
        /// <value>The simulation instance.</value>
        public InfluxApplicationInstanceConfiguration SimulationInstance { get; private set; }

        /// <summary>
        /// Gets the cache configuration instance.
        /// </summary>
        /// <value>The cache configuration instance.</value>
        public InfluxCacheConfiguration Cache { get; private set; }
    }

    /// <summary>
    /// The application configuration instance for either configuration, execution or simulation.
    /// </summary>
    public class InfluxApplicationInstanceConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InfluxApplicationInstanceConfiguration"/> class.
        /// </summary>
        public InfluxApplicationInstanceConfiguration()
        {
            // Empty arrays let a fresh instance be enumerated without null checks, the same as
            // Modules on the parent.
            WebServices = new InfluxWebServiceConfiguration[0];
            ServicesTypes = new InfluxServiceTypeConfiguration[0];
            // The setter is private, so this object is always the one created here and its values
            // are changed in place.
            ComputeDispatcherOptions = new InfluxComputeDispatcherOptions();
        }

        /// <summary>
        /// Gets or sets the service types.
        /// </summary>
        /// <value>The service types.</value>
        public InfluxServiceTypeConfiguration[] ServicesTypes { get; set; }

        /// <summary>
        /// Gets or sets the web services types.
        /// </summary>
        /// <value>The web services types.</value>
        public InfluxWebServiceConfiguration[] WebServices { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the schedulers are disable.
        /// </summary>
        /// <value><c>true</c> if the schedulers are disable; otherwise, <c>false</c>.</value>
        public bool DisableSchedulers { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the temporal chart is enable.
        /// </summary>
        /// <value><c>true</c> if the temporal chart is enable; otherwise, <c>false</c>.</value>
        public bool EnableChartWindow { get; set; }


        /// <summary>
        /// Gets the compute dispatcher options.
        /// </summary>
        /// <value>The compute dispatcher options.</value>
        public InfluxComputeDispatcherOptions ComputeDispatcherOptions { get; private set; }
    }

    /// <summary>
    /// Authorization Configuration
    /// </summary>
    public class InfluxAuthorizationConfiguration
    {
        /// <summary>
        /// Gets or sets the central application.
        /// </summary>
        /// <value>The central application.</value>
        public InfluxCentralAppConfiguration CentralApp
        {
            get;
            set;
        }

        public InfluxAuthorizationMode Mode
        {
            get;
            set;
        }

        /// <summary>
        /// Nothing is pre-created here. CentralApp stays null and Mode keeps its type's zero value
        /// until configuration sets them.
        /// </summary>
        public InfluxAuthorizationConfiguration()
        {
        }
    }

    /// <summary>
    /// Central Application Configuration
    /// </summary>
    public class InfluxCentralAppConfiguration
    {
        public string WebApiAdress
        {
            get;
            set;
        }

        /// <summary>
        /// WebApiAdress stays null until configuration sets it.
        /// </summary>
        public InfluxCentralAppConfiguration()
        {
        }
    }

    /// <summary>
    /// The ComputeDispatcherOptions class.
    /// </summary>
    public class InfluxComputeDispatcherOptions
    {
        public InfluxComputeDispatcherOptions()
        {
            // One hour, i.e. 3600 seconds, is the default when configuration gives no other value.
            PresentTimeOffsetLimit = TimeSpan.FromHours(1);
        }

        /// <summary>
        /// Gets or sets the offset that called present time to be reasonably close.
        /// </summary>
        /// <value>The offset.</value>
        public TimeSpan PresentTimeOffsetLimit { get; set; }
    }

    /// <summary>
    /// The application culture configuration class.
    /// </summary>
    public class InfluxCultureConfiguration
    {
        /// <summary>
        /// Initializes a new instance of <see cref="InfluxCultureConfiguration"/> class.
        /// </summary>
        public InfluxCultureConfiguration()
        {
        }

        /// <summary>
        /// Gets or sets the location configuration.
        /// </summary>
        /// <value>The name of location configuration.</value>
        public string Location { get; set; }
    }

    /// <summary>
    /// The application http proxy server configuration class.
    /// </summary>
    public class InfluxHttpProxyConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InfluxHttpProxyConfiguration"/> class.
        /// </summary>
        public InfluxHttpProxyConfiguration()
        {
            // The proxy is off by default. ServerAddress and the credentials stay null and Port
            // stays 0 until set.
            Enable = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether use proxy server.
        /// </summary>
        /// <value><c>true</c> to use proxy server; <value>false</value> otherwise.</value>
        public bool Enable { get; set; }

        /// <summary>
        /// Gets or sets the proxy server address.
        /// </summary>
        /// <value>The proxy server address.</value>
        public string ServerAddress { get; set; }

        /// <summary>
        /// Gets or sets the proxy port.
        /// </summary>
        /// <value>The proxy port.</value>
        public int Port { get; set; }

        /// <summary>
        /// Gets or sets the account user name needed for proxy server.
        /// </summary>
        /// <value>The account user name.</value>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the account password needed for proxy server.
        /// </summary>
        /// <value>The account password.</value>
        public string Password { get; set; }
    }

    /// <summary>
    /// The application identity server configuration class.
    /// </summary>
    public class InfluxIdentityServerConfiguration
    {
        /// <summary>
        /// Gets or sets the uri of the authority application.
        /// </summary>
        /// <value>The authority.</value>
        public string Authority { get; set; }

        /// <summary>
        /// Gets or sets the uri of the additional authority applications.
        /// </summary>
        /// <value>The PKCE security authorities.</value>
        public string[] AdditionalAuthorities { get; set; }

        /// <summary>
        /// Gets or sets the uri of the internal authority application.
        /// </summary>
        /// <remarks>You can specify this property if your application is referred by its public authority address and you can not contact this public address from the application server.</remarks>
        /// <value>The internal application authority.</value>
        public string InternalAuthority { get; set; }

        /// <summary>
        /// Gets or sets if the identity server requires https.
        /// </summary>
        /// <value>True if es required https; otherwise, false.</value>
        public bool RequireHttpsMetadata { get; set; }

        /// <summary>
        /// Gets a value indicating the identifier of the audience.
        /// </summary>
        /// <value>The identifier of the audience.</value>
        /// <remarks>This value will be compute from the <see cref="ApplicationId"/> property by adding .api at the end. This property is ready only.</remarks>
        public string Audience
        {
            get
            {
                // This is computed on every read, so it follows later changes to ApplicationId.
                // For example, "app" gives "app.api". A null ApplicationId concatenates as
                // nothing, giving ".api".
                return ApplicationId + ".api";
            }
        }

        /// <summary>
        /// Gets a value indicating the identifier of the client application.
        /// </summary>
        /// <value>The identifier of the client application.</value>
        /// <remarks>This value will be compute from the <see cref="ApplicationId"/> property by adding .web at the end. This property is ready only.</remarks>
        public string ClientId
        {
            get
            {
                // This is derived the same way as Audience. For example, "app" gives "app.web".
                return ApplicationId + ".web";
            }
        }

        /// <summary>
        /// Gets or sets the identifier of this application.
        /// </summary>
        /// <value>The identifier of this application.</value>
        public string ApplicationId { get; set; }

        /// <summary>
        /// Gets or sets the secret key of this application.
        /// </summary>
        /// <value>The secret key of this application.</value>
        public string ClientSecret { get; set; }

        /// <summary>
        /// Gets or sets the scope claim needed to access this application.
        /// </summary>
        /// <value>The scope claim needed to access this application.</value>
        public string ScopeClaim { get; set; }

        /// <summary>
        /// Gets a value indicating the scope.
        /// </summary>
        /// <value>The scope value.</value>
        /// <remarks>This value will be compute from the <see cref="ApplicationId"/> and <see cref="ScopeClaim"/>. This property is ready only.</remarks>
        public string FullScopeClaim
        {
            get
            {
                // The scope claim and the derived API scope are joined with a single space. For
                // example, ScopeClaim "read" with ApplicationId "app" gives "read app.api.scope".
                return ScopeClaim + " " + ApplicationId + ".api.scope";
            }
        }

        /// <summary>
        /// Gets the public authorization address.
        /// </summary>
        /// <returns>The public authorization address.</returns>
        public string GetPublicAuthority()
        {
            // This returns Authority as set and never substitutes InternalAuthority.
            return Authority;
        }

        /// <summary>
        /// Gets the internal authorization address.
        /// </summary>
        /// <remarks>If undefine, the function will return the public authorization address.</remarks>
        /// <returns>The internal authorization address.</returns>
        public string GetInternalAuthority()
        {
            // Both null and empty count as unset and fall back to Authority. A whitespace-only
            // value does not count as unset and is returned.
            if (!string.IsNullOrEmpty(InternalAuthority))
            {
                return InternalAuthority;
            }
            return Authority;
        }
        /// <summary>
        /// Gets all authorized address.
        /// </summary>
        /// <returns>All authorized address.</returns>
        public string[] GetAllAuthorities()
        {
            // Authority is always placed first, even when it is null, so it leads the result.
            var authorities = new System.Collections.Generic.List<string>() { Authority };
            // A null or empty AdditionalAuthorities adds nothing, and the result then holds
            // Authority alone.
            if(AdditionalAuthorities != null && AdditionalAuthorities.Length > 0)
            {
                authorities.AddRange(AdditionalAuthorities);
            }
            // Distinct keeps the first occurrence of each value in order and compares strings by
            // ordinal, case-sensitive equality. For example, Authority "a" with additional ["b",
            // "a", "A"] gives ["a", "b", "A"].
            return authorities.Distinct().ToArray();
        }
    }

    /// <summary>
    /// The application module configuration class.
    /// </summary>
    public class InfluxModuleConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InfluxModuleConfiguration"/> class.
        /// </summary>
        public InfluxModuleConfiguration()
        {
            // A module is enabled unless its configuration explicitly sets Enable to false.
            Enable = true;
        }

        /// <summary>
        /// Gets or sets the name of the module.
        /// </summary>
        /// <value>The name of the module.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the path of the module.
        /// </summary>
        /// <value>The path of the module.</value>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the type of the module.
        /// </summary>
        /// <value>The type of the module.</value>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the module should be enable.
        /// </summary>
        /// <value><c>true</c> if the module should be enable; otherwise, <c>false</c>.</value>
        public bool Enable { get; set; }
    }

    /// <summary>
    /// The application purge configuration class.
    /// </summary>
    public class InfluxPurgeConfiguration
    {
        /// <summary>
        /// Gets or sets the size of query block for double data samples.
        /// </summary>
        /// <value>The size of query block.</value>
        public int BlockSizeDataSampleDouble { get; set; } = 10000;

        /// <summary>
        /// Gets or sets the size of query block for binary data samples.
        /// </summary>
        /// <value>The size of query block.</value>
        public int BlockSizeDataSampleBinary { get; set; } = 200;

        /// <summary>
        /// Gets or sets the size of query block for double forecast data.
        /// </summary>
        /// <value>The size of query block.</value>
        public int BlockSizeForecastDouble { get; set; } = 200;

        /// <summary>
        /// Gets or sets the size of query block for binary data section.
        /// </summary>
        /// <value>The size of query block.</value>
        public int BlockSizeForecastBinary { get; set; } = 4;
    }

    /// <summary>
    /// The application servicetype configuration class.
    /// </summary>
    public class InfluxServiceTypeConfiguration
    {
        /// <summary>
        /// Gets or sets the service contract.
        /// </summary>
        /// <value>The service contract.</value>
        public string Contract { get; set; }

        /// <summary>
        /// Gets or sets the service type.
        /// </summary>
        /// <value>The service type.</value>
        public string Type { get; set; }
    }

    /// <summary>
    /// The application Sms configuration class.
    /// </summary>
    public class InfluxSmsConfiguration
    {
        /// <summary>
        /// Gets or sets the host; in fact the SOAP web service url.
        /// </summary>
        /// <value>The url.</value>
        public string WebServiceUrl { get; set; }

        /// <summary>
        /// Gets or sets the account user name needed for send sms.
        /// </summary>
        /// <value>The account user name.</value>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the account password needed for send sms.
        /// </summary>
        /// <value>The account password.</value>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the mail address of the sender.
        /// </summary>
        /// <value>The mail address of the sender.</value>
         public string FromAddress { get; set; }
    }

    /// <summary>
    /// The application SMTP configuration class.
    /// </summary>
    public class InfluxSmtpConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InfluxSmtpConfiguration"/> class.
        /// </summary>
        public InfluxSmtpConfiguration()
        {
            // These defaults apply when configuration gives no SMTP values. UseSSL stays false,
            // and ReplyAddress, UserName and Password stay null.
            ServerAddress = "my server";
            FromAddress = "influx@influx.com";
            Port = 25;
        }

        /// <summary>
        /// Gets or sets a value indicating whether SSL encryption is used to access the SMTP server.
        /// </summary>
        /// <value><c>true</c> if use SSL; otherwise, <c>false</c>.</value>
        public bool UseSSL { get; set; }

        /// <summary>
        /// Gets or sets the name or IP of the host used for SMTP transactions.
        /// </summary>
        /// <value>The SMTP server adress.</value>
        public string ServerAddress { get; set; }

        /// <summary>
        /// Gets or sets the port used for SMTP transactions.
        /// </summary>
        /// <value>The SMTP server port</value>
        public int Port { get; set; }

        /// <summary>
        /// Gets or sets the mail address of the sender.
        /// </summary>
        /// <value>The mail address of the sender.</value>
        public string FromAddress { get; set; }

        /// <summary>
        /// Gets or sets the reply address of the sender.
        /// </summary>
        /// <value>The reply address of the sender.</value>
        public string ReplyAddress { get; set; }

        /// <summary>
        /// Gets or sets the account user name needed for access to SMTP server (email address).
        /// </summary>
        /// <value>The account user name.</value>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the account password needed for access to SMTP server.
        /// </summary>
        /// <value>The account password.</value>
        public string Password { get; set; }
    }

    /// <summary>
    /// The application web host configuration class.
    /// </summary>
    public class InfluxWebHostConfiguration
    {
        /// <summary>
        /// Gets or sets the local address used when hosting web services.
        /// </summary>
        /// <value>The client application.</value>
        public Uri BaseAddress { get; set; }

        /// <summary>
        /// BaseAddress stays null until configuration sets it.
        /// </summary>
        public InfluxWebHostConfiguration()
        {
        }
    }

    /// <summary>
    /// The webservice configuration class.
    /// </summary>
    public class InfluxWebServiceConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InfluxWebServiceConfiguration"/> class.
        /// </summary>
        public InfluxWebServiceConfiguration()
        {
            // Classic is the host type unless configuration chooses another.
            HostType = InfluxServiceHostType.Classic;
        }

        /// <summary>
        /// Gets or sets the name of the application.
        /// </summary>
        /// <value>The name of the application.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the type of the application.
        /// </summary>
        /// <value>The type of the application.</value>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the Host Type of the application.
        /// </summary>
        /// <value>The Type of the Host serviceHost for the application.</value>
        public InfluxServiceHostType HostType { get; set; }
    }
}
