/*
 * Holds one table's name, owner, creation date and IsUserTable flag, plus separate ArrayLists for
 * columns, indexes, triggers, permissions and constraints, with back references to its database
 * and server; ToString returns Name.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace SQLSeverConsole
{
	/// <summary>
	/// Summary description for Table.
	/// </summary>
	public class Table
	{
    public Database          Database;
    public SQLServer         SQLServer;
    public string            Name = "";
    public string            OwnerName = "";
    /// <summary>
    /// Starts as the local time at construction until something assigns it.
    /// </summary>
    public DateTime          CreateDate = DateTime.Now;
    public bool              IsUserTable = false;
    public ArrayList         ColumnsArrayList = new ArrayList();
    public ArrayList         IndexesArrayList = new ArrayList();
    public ArrayList         TriggersArrayList = new ArrayList();
    public ArrayList         Permissions = new ArrayList();
    public ArrayList         ConstraintsArrayList = new ArrayList();
    public bool              UILoaded = false;

		public Table()
		{
		}
    public override string ToString()
    {
      return Name;
    }
	}
}
