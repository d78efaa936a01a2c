/*
 * Holds one database user's name, Login, UID, GID, dates and PermissionsArrayList, with back
 * references to its database and server; ToString returns Name for display.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace SQLSeverConsole
{
	/// <summary>
	/// Summary description for User.
	/// </summary>
	public class User
	{
    public Database          Database;
    public SQLServer         SQLServer;
    public string            Name = "";
    public string            Login = "";
    public string            UID = "";
    public string            GID = "";
    /// <summary>
    /// Both dates start as the local time at construction until something assigns them.
    /// </summary>
    public DateTime          CreateDate = DateTime.Now;
    public DateTime          UpdateDate = DateTime.Now;
    public ArrayList         PermissionsArrayList = new ArrayList();
    public bool              UILoaded = false;


		public User()
		{
		}
    public override string ToString()
    {
      return Name;
    }
	}
}
