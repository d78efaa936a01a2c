/*
 * Holds the same back references as PermType plus its own PermTypesArrayList, but has no Name and
 * no ToString override, so string conversion gives the default type name.
 */
using System.Collections;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace SQLSeverConsole
{
	/// <summary>
	/// Summary description for Permission.
	/// </summary>
	public class Permission
	{
    public User                 User;
    public Table                Table;
    public View                 View;
    public StoredProcedure      StoredProcedure;
    public Database             Database;
    public SQLServer            SQLServer;
    public ArrayList            PermTypesArrayList = new ArrayList();
    public bool                 UILoaded = false;

		public Permission()
		{
		}
	}
}
