/*
 * Sends one SmsMessage as an SMS campaign.
 */
namespace FendaVia.Influx
{
    public interface ISmsService
    {
        void SendSmsCampaign(SmsMessage message);
    }
}
