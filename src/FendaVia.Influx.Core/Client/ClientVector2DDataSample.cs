/*
 * Client form of one vector data sample: the vector plus its time, validity and missing flags. One
 * constructor accepts a sample holding a Vector2D, which it converts; the other accepts an already
 * converted ClientVector2D. Both constructors copy the flags through AssignValues.
 */
namespace FendaVia.Influx.Client
{
    using FendaVia.Em2s.TimeSeries;
    using System;

    public class ClientVector2DDataSample
    {
        public ClientVector2DDataSample(DataSample<Vector2D> dataSample)
        {
            // A missing sample leaves Vector2D null, but IsMissing, Time and IsValid are still
            // copied.
            if (dataSample.IsNotMissing())
            {
                this.Vector2D = new ClientVector2D(dataSample.Value);
            }

            this.AssignValues(dataSample);
        }

        public ClientVector2DDataSample(DataSample<ClientVector2D> dataSample)
        {
            if (dataSample.IsNotMissing())
            {
                this.Vector2D = dataSample.Value;
            }

            this.AssignValues(dataSample);
        }

        public ClientVector2D Vector2D { get; set; }

        public DateTime Time { get; set; }

        public bool IsValid { get; set; }

        public bool IsMissing { get; set; }

        /// <summary>
        /// Takes the non-generic IDataSample so that both constructor overloads can share it.
        /// </summary>
        private void AssignValues(IDataSample dataSample)
        {
            this.IsMissing = dataSample.IsMissing;
            this.Time = dataSample.Time;
            this.IsValid = dataSample.IsValid;
        }
    }
}
