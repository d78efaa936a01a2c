/*
 * Holds a user-defined function's name, owner, code and creation date, with links to its server
 * and database and flags IsScalar, IsTable and UILoaded, all false at first; ToString gives the
 * name.
 */
using System;

namespace SQLSeverConsole
{
	/// <summary>
	/// Summary description for Function.
	/// </summary>
	public class Function
	{
    public SQLServer           SQLServer;
    public Database            Database;
    public string              Name = "";
    public string              OwnerName = "";
    public string              Code = "";
    public DateTime            CreateDate = DateTime.Now;
    public bool                IsScalar = false;
    public bool                IsTable = false;
    public bool                UILoaded = false;

		public Function()
		{
		}
    public override string ToString()
    {
      return Name;
    }
	}
}
