/*
 * Connection settings and the database list for one server instance; ToString returns Name, so the
 * server shows by name in lists and string conversion.
 */
using System.Collections;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace SQLSeverConsole
{
	/// <summary>
	/// Summary description for SQLServer.
	/// </summary>
	public class SQLServer
	{
  	public string              Name = "";
  	/// <summary>
  	/// When SSPI is true, TableNameForm connects with integrated security and leaves Login and
  	/// Password out of the connection string.
  	/// </summary>
  	public bool                SSPI = true;
  	public string              Login = "";
  	public string              Password = "";
    public ArrayList           DatabasesArrayList = new ArrayList();
    public bool                IsSQL7 = false;
    public bool                IsSQL2K = false;
    public bool                UILoaded = false;

		public SQLServer()
		{
		}
    public override string ToString()
    {
      return Name;
    }
	}
}
