/*
 * Holds one stored procedure's name, Code text, owner and creation date, with back references to
 * its server and database; CreateDate starts as local time at construction, and ToString returns
 * Name.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace SQLSeverConsole
{
	/// <summary>
	/// Summary description for StoredProcedure.
	/// </summary>
	public class StoredProcedure
	{
    public SQLServer           SQLServer;
    public Database            Database;
    public string              Name = "";
    public string              Code = "";
    public DateTime            CreateDate = DateTime.Now;
    public string              OwnerName = "";
    public bool                UILoaded = false;

		public StoredProcedure()
		{
		}
    public override string ToString()
    {
      return Name;
    }
	}
}
