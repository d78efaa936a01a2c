/*
 * Holds one rule's name, Code text, owner and creation date, with back references to its server
 * and database; CreateDate starts as local time at construction, and ToString returns Name.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace SQLSeverConsole
{
	/// <summary>
	/// Summary description for Rule.
	/// </summary>
	public class Rule
	{
    public SQLServer        SQLServer;
    public Database         Database;
    public string           Name = "";
    public string           Code = "";
    public string           OwnerName = "";
    public DateTime         CreateDate = DateTime.Now;
    public bool             UILoaded = false;

		public Rule()
		{
		}
    public override string ToString()
    {
      return Name;
    }
	}
}
