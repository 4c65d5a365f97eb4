namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// A purge SQL command, run again and again until it deletes no more rows (it deletes by blocks).
    /// </summary>
    public class PurgeSqlCommand
    {
        public PurgeSqlCommand(string sqlCommandText)
        {
            SqlCommandText = sqlCommandText;
        }

        public string SqlCommandText { get; }

        public override string ToString() => SqlCommandText;
    }
}
