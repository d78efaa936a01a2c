/*
 * Holds an extended stored procedure's name, owner and creation date with links to its server and
 * database, and ToString gives the name for display.
 */
using System;

namespace SQLSeverConsole
{
	/// <summary>
	/// Summary description for ExtendedStoredProcedure.
	/// </summary>
	public class ExtendedStoredProcedure
	{
    public SQLServer           SQLServer;
    public Database            Database;
    public string              Name = "";
    public string              OwnerName = "";
    public DateTime            CreateDate = DateTime.Now;

		public ExtendedStoredProcedure()
		{
		}
    public override string ToString()
    {
      return Name;
    }
	}
}
