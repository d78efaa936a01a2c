/*
 * Supplies the drop-down list of tables for a Column property shown in a property grid. When the
 * edited object is a Column, it opens a SqlConnection built from that column's server and
 * database, reads the name of each user table from sysobjects in name order, and returns them
 * after a leading "<No Table Selected>" entry. Any other object, or a database with no user
 * tables, gets an empty list.
 */
using System.ComponentModel;
using System.Data.SqlClient;
using System.Collections;

namespace SQLSeverConsole
{
	public class ColumnFKTableListTypeConverter : StringConverter
	{
		public ColumnFKTableListTypeConverter()
		{
		}

		public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			TypeConverter.StandardValuesCollection svc;

			if(context.Instance is Column)
			{
				Column col = (Column)context.Instance;
				SQLServer srv = col.SQLServer;
				Database db = col.Database;

				SqlConnection cn = new SqlConnection
					("Data Source=" + srv.Name + ";" + 
					(srv.SSPI ? "Integrated Security=SSPI;" : "User Id=" + srv.Login + ";Password=" + srv.Password) 
					+ ";Initial Catalog=" + db.Name + ";");
				cn.Open();

				SqlCommand cmd = new SqlCommand("select name from sysobjects where type='U' order by name", cn);
				SqlDataReader dr = cmd.ExecuteReader();
				ArrayList arl = new ArrayList();
				while(dr.Read())
				{
					arl.Add(dr["name"].ToString());
				}
				dr.Close();
				cn.Close();

				if(arl.Count > 0)
				{
					// The array is one longer than the table count because slot 0 holds the
					// placeholder. For example, 3 tables give 4 entries.
					string[] s = new string[arl.Count + 1];

					s[0] = "<No Table Selected>";

					int i=1;
					foreach(string ts in arl)
					{
						s[i] = ts;
						i++;
					}

					svc = new TypeConverter.StandardValuesCollection(s);
				}
				else
				{
					string[] s = new string[0];
					svc = new TypeConverter.StandardValuesCollection(s);
				}
			}
			else
			{
				string[] s = new string[0];
				svc = new TypeConverter.StandardValuesCollection(s);
			}
            return svc;
    	}

		/// <summary>
		/// Returning true makes the property grid offer these values as a list.
		/// </summary>
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
        	return true;
		}

	}
}
