namespace FendaVia.Influx.Entities
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Globalization;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Text;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.Client;
    using FendaVia.Influx.Execution;

    /// <summary>
    /// External model input.
    /// </summary>
    [DataContract(Name = "ExternalModelInput", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), "ExternalModelInput")]
    public class ExternalModelInput : ModelScalarInput, IContextualValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalModelInput"/> class.
        /// </summary>
        public ExternalModelInput()
        {
            // New inputs write values at the exact start and end of the window by default.
            this.WriteValueAtExactBeginAndEndTime = true;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use the invariant culture.
        /// </summary>
        /// <value><c>true</c> if use the invariant culture; otherwise, <c>false</c>.</value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "UseInvariantCulture")]
        public bool UseInvariantCulture { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to write the value at the exact begining and end time.
        /// </summary>
        /// <value><c>true</c> if write the value at the exact begining and end time; otherwise, <c>false</c>.</value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "WriteValueAtExactBeginAndEndTime")]
        public bool WriteValueAtExactBeginAndEndTime { get; set; }

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "FileName")]
        [Required]
        public string FileName { get; set; }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        /// <param name="context">The context.</param>
        public override void Validate(IObjectValidationContext context)
        {
            ValidationHelper.IsNotNull(context);

            // FileName is combined with the run folder, so a blank name or a name that
            // PathHelper.IsValid rejects is reported as an invalid path.
            if (string.IsNullOrWhiteSpace(this.FileName) || !FendaVia.Em2s.IO.PathHelper.IsValid(this.FileName))
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, EntitiesResources.InvalidPath));
            }
        }

        /// <summary>
        /// Writes a data sample file.
        /// </summary>
        /// <param name="dataSamples">The data samples.</param>
        /// <param name="baseDirectory">The base directory.</param>
        /// <param name="externalModelFileFormat">The file format.</param>
        internal void WriteDataSamples(IEnumerable<DataSample<double>> dataSamples, string baseDirectory, ExternalModelFileFormat externalModelFileFormat)
        {
            // The whole content is built before any directory is created. The file is overwritten
            // if it exists.
            var dataSamplesFileContent = this.GetDataSamplesFileContent(dataSamples, externalModelFileFormat);

            var fullPath = Path.Combine(baseDirectory, this.FileName);
            var fileDirectory = Path.GetDirectoryName(fullPath);

            if (!Directory.Exists(fileDirectory))
            {
                Directory.CreateDirectory(fileDirectory);
            }

            File.WriteAllText(fullPath, dataSamplesFileContent);
        }

        /// <summary>
        /// Gets the data samples file content.
        /// </summary>
        /// <param name="dataSamples">The data samples.</param>
        /// <param name="externalModelFileFormat">The file format.</param>
        /// <returns>The file content.</returns>
        internal string GetDataSamplesFileContent(IEnumerable<DataSample<double>> dataSamples, ExternalModelFileFormat externalModelFileFormat)
        {
            var dataSeparator = externalModelFileFormat.DataSeparator;
            var dateTimeFormat = externalModelFileFormat.DateTimeFormat;
            // A new NumberFormatInfo starts from invariant settings, and only the decimal
            // separator is changed. With "," as the separator, 1.5 is written as "1,5".
            var numberFormatInfo = new NumberFormatInfo
            {
                NumberDecimalSeparator = externalModelFileFormat.DecimalSeparator
            };

            var stringBuilder = new StringBuilder();
            // The header uses the same separator as the rows, e.g. "Time,Value,Validity".
            stringBuilder.AppendLine("Time" + dataSeparator + "Value" + dataSeparator + "Validity");
            foreach (var dataSample in dataSamples)
            {
                // Missing samples get an empty value and the Missing validity, e.g.
                // "time,,Missing".
                var valueString = string.Empty;
                var validity = ClientDataSampleValidity.Missing;

                if (dataSample.IsNotMissing())
                {
                    valueString = dataSample.Value.ToString(numberFormatInfo);
                    validity = dataSample.IsValid ? ClientDataSampleValidity.Valid : ClientDataSampleValidity.Invalid;
                }

                // A null provider means the current culture. In a custom format "/" and ":" become
                // that culture's separators, so without the invariant culture the same format can
                // produce different text on different servers.
                var timeString = dataSample.Time.ToString(dateTimeFormat, this.UseInvariantCulture ? CultureInfo.InvariantCulture : null);

                stringBuilder.AppendLine($"{timeString}{dataSeparator}{valueString}{dataSeparator}{validity}");
            }

            return stringBuilder.ToString();
        }
    }
}
