/*
 * Holds an index's name and its columns in an untyped ArrayList, with links to server, database
 * and table; ToString gives the name.
 */
using System.Collections;

namespace SQLSeverConsole
{
	/// <summary>
	/// Summary description for Index.
	/// </summary>
	public class Index
	{
    public SQLServer           SQLServer;
    public Database            Database;
    public Table               Table;
    public string              Name = "";
    public ArrayList           ColumnsArrayList = new ArrayList();

		public Index()
		{
		}
    public override string ToString()
    {
      return Name;
    }
	}
}
