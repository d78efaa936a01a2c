/*
 * Holds one view's name, Code text, owner, creation date and ColumnsArrayList, with back
 * references to its database and server; CreateDate starts as local time at construction, and
 * ToString returns Name.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace SQLSeverConsole
{
	/// <summary>
	/// Summary description for View.
	/// </summary>
	public class View
	{
    public Database          Database;
    public SQLServer         SQLServer;
    public string            Name = "";
    public string            Code = "";
    public string            OwnerName = "";
    public DateTime          CreateDate = DateTime.Now;
    public ArrayList         ColumnsArrayList = new ArrayList();
    public bool              UILoaded = false;

    public View() {
    }

    public override string ToString()
    {
      return Name;
    }
	}
}
