/*
 * Holds one database's name, owning server and creation time, which defaults to when the object is
 * constructed. It keeps a separate list for each kind of object: user and system tables, stored
 * and extended procedures, views, users, roles, rules, and scalar and table functions. ToString
 * returns Name.
 */
using System;
using System.Collections;

namespace SQLSeverConsole
{
	public class Database
	{	
		public SQLServer SQLServer;				

		public string Name = "";
		public DateTime CreateDate = DateTime.Now;

		public ArrayList UserTablesArrayList = new ArrayList();
		public ArrayList SystemTablesArrayList = new ArrayList();
		public ArrayList StoredProceduresArrayList = new ArrayList();
		public ArrayList ViewsArrayList = new ArrayList();
		public ArrayList UsersArrayList = new ArrayList();
		public ArrayList RolesArrayList = new ArrayList();
		public ArrayList ExtendedStoredProceduresArrayList = new ArrayList();
		public ArrayList RulesArrayList = new ArrayList();
		public ArrayList ScalarFunctionsArrayList = new ArrayList();
		public ArrayList TableFunctionsArrayList = new ArrayList();

		public bool UILoaded = false;

		public Database()
		{
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
