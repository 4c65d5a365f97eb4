/*
 * Client form of a two-dimensional vector, where X and Y each carry the raw double along with its
 * UI text. It is built either from formatted values that are already made or from a Vector2D. In
 * the second case, both text arguments of each component get the same ToUIValue string.
 */
namespace FendaVia.Influx.Client
{
    using FendaVia.Em2s.TimeSeries;
    using System.Runtime.Serialization;

    public class ClientVector2D
    {
        public ClientVector2D()
        {            
        }
        public ClientVector2D(ClientFormattedDoubleValue x, ClientFormattedDoubleValue y)
        {
            this.X = x;
            this.Y = y;
        }

        public ClientVector2D(Vector2D vector)
        {
            // Each component is formatted once, and that string is reused for both text arguments
            // below.
            var xUiValue = vector.X.ToUIValue();
            var yUiValue = vector.Y.ToUIValue();
            this.X = new ClientFormattedDoubleValue(vector.X, xUiValue, xUiValue);
            this.Y = new ClientFormattedDoubleValue(vector.Y, yUiValue, yUiValue);
        }

        [DataMember]
        public ClientFormattedDoubleValue X { get; set; }

        [DataMember]
        public ClientFormattedDoubleValue Y { get; set; }
    }
}
