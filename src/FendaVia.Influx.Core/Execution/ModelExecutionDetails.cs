namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Info about model execution, that are wapped in one class.
    /// </summary>
    public class ModelExecutionDetails
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModelExecutionDetails"/> class.
        /// </summary>
        public ModelExecutionDetails()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelExecutionDetails"/> class.
        /// </summary>
        public ModelExecutionDetails(int id, string messages, string errors, double? folderSize)
        {
            // Values are stored as given. Null messages, errors or folder size stay null, and
            // nothing is validated.
            Id = id;
            Messages = messages;
            Errors = errors;
            FolderSize = folderSize;
        }

        /// <summary>
        /// Id 
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Messages
        /// </summary>
        public string Messages { get; set; }

        /// <summary>
        /// Errors
        /// </summary>
        public string Errors { get; set; }

        /// <summary>
        /// Size of the execution folder.
        /// </summary>
        public double? FolderSize { get; set; }
    }
}
