/*
 * Sends one SMS campaign as a single JSON POST to an HTTP SMS service. The address, sender, user
 * name and password are read from a configuration supplier on every call. The request carries all
 * recipients at once, and any failure is thrown to the caller: SmsSender catches and traces it.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using FendaVia.Influx.ApplicationConfiguration;
using Newtonsoft.Json;

namespace FendaVia.Influx
{
    /// <summary>
    /// <see cref="ISmsService"/> sending the campaigns through the AllMySms HTTP service whose address and account are
    /// given by the application's SMS configuration (<see cref="InfluxSmsConfiguration"/>).
    /// </summary>
    public class AllMySmsService : ISmsService
    {
        /// <summary>
        /// One HttpClient with a 30-second timeout is shared by every instance, so campaigns reuse
        /// its connections instead of opening one client per send.
        /// </summary>
        private static readonly HttpClient SharedClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private readonly Func<InfluxSmsConfiguration> configuration;

        public AllMySmsService()
            : this(() => InfluxEnvironment.ApplicationConfiguration?.Sms)
        {
        }

        public AllMySmsService(Func<InfluxSmsConfiguration> configuration)
        {
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public void SendSmsCampaign(SmsMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            var smsConfiguration = configuration();
            // This check runs before anything is sent. Without a configuration or a service
            // address, the call throws.
            if (smsConfiguration == null || string.IsNullOrWhiteSpace(smsConfiguration.WebServiceUrl))
            {
                throw new InvalidOperationException("The SMS service is not configured (Sms:WebServiceUrl).");
            }

            // The recipients' numbers are joined with commas into one "to" field, so two
            // recipients A and B give "A,B".
            var payload = new
            {
                from = smsConfiguration.FromAddress,
                to = string.Join(",", message.Recipients.Select(r => r.MobilePhoneNumber)),
                text = message.Message
            };

            using (var request = new HttpRequestMessage(HttpMethod.Post, smsConfiguration.WebServiceUrl))
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");
                if (!string.IsNullOrEmpty(smsConfiguration.UserName))
                {
                    // This is Basic authentication: the user name and password are joined by a
                    // colon, UTF-8 encoded and Base64-encoded. The header is added only when a
                    // user name is configured.
                    var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(smsConfiguration.UserName + ":" + smsConfiguration.Password));
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic", credentials);
                }

                // The synchronous Send blocks until the answer arrives or the timeout expires. Any
                // non-success status becomes an InvalidOperationException that carries the code
                // and the reason.
                using (var response = SharedClient.Send(request))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new InvalidOperationException(
                            "The SMS service answered " + (int)response.StatusCode + " " + response.ReasonPhrase + ".");
                    }
                }
            }
        }
    }
}
