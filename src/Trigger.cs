/*
 * Holds one trigger's name and Code text, with back references to its server, database and table;
 * ToString returns Name.
 */
using System.Data.SqlClient;
using System.Windows.Forms;

namespace SQLSeverConsole
{
	/// <summary>
	/// Summary description for Trigger.
	/// </summary>
	public class Trigger
	{
    public SQLServer      SQLServer;
    public Database       Database;
    public Table          Table;
    public string         Name = "";
    public string         Code = "";
    public bool           UILoaded = false;

		public Trigger()
		{
		}
    public override string ToString()
    {
      return Name;
    }
	}
}
