/*
 * Plain data holder for one permission kind, with public fields that link it back to its user,
 * table, view, stored procedure, database and server; ToString returns Name, so list controls and
 * string conversion display that name.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace SQLSeverConsole
{
	/// <summary>
	/// Summary description for PermType.
	/// </summary>
	public class PermType
	{
    public User                User;
    public Table               Table;
    public View                View;
    public StoredProcedure     StoredProcedure;
    public Database            Database;
    public SQLServer           SQLServer;
    public string              Name = "";
    public int                 Type = 0;
    public int                 HasAccess = 0;
    public ArrayList           PermTypesArrayList = new ArrayList();
    public bool                UILoaded = false;

		public PermType()
		{
		}
    public override string ToString()
    {
      return Name;
    }
	}
}
