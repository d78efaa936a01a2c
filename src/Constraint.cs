/*
 * Holds a constraint's name and SQL code with links to its table, column, database and server;
 * ToString returns the name.
 */
namespace SQLSeverConsole
{
	public class Constraint
	{
		public string Name = "";
		public string Code = "";

		public Table Table = null;
		public Column Column = null;
		public Database Database = null;
		public SQLServer SQLServer = null;

		public bool UILoaded = false;

		public Constraint()
		{
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
