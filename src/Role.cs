/*
 * Holds one database role's name, GID, dates and UsersArrayList, with back references to its
 * database and server; ToString returns Name for display.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace SQLSeverConsole
{
	/// <summary>
	/// Summary description for Role.
	/// </summary>
	public class Role
	{
    public Database          Database;
    public SQLServer         SQLServer;
    public string            Name = "";
    public string            GID = "";
    /// <summary>
    /// Both dates start as the local time at construction until something assigns them.
    /// </summary>
    public DateTime          CreateDate = DateTime.Now;
    public DateTime          UpdateDate = DateTime.Now;
    public ArrayList         UsersArrayList = new ArrayList();
    public bool              UILoaded = false;

		public Role()
		{
		}
    public override string ToString()
    {
      return Name;
    }
	}
}
