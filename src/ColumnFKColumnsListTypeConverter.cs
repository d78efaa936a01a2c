/*
 * Builds the drop-down for Column.ForeignKeyColumn. On each request it opens a connection from the
 * column's SQLServer and Database and lists, sorted by name, the columns of the chosen foreign key
 * table whose type matches the column's own Type. When nothing matches, or the instance is not a
 * Column, it returns an empty list rather than a placeholder.
 */
namespace SQLSeverConsole 
{
  using System;
  using System.Data.SqlClient;
  using System.Collections;
  using System.ComponentModel;
  using System.Windows.Forms;

	public class ColumnFKColumnsListTypeConverter : StringConverter
	{
		public ColumnFKColumnsListTypeConverter()
		{ 
		}

    public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
    {
      if (context.Instance is Column)
      {
        Column column = (Column)context.Instance;
        SQLServer sqlServer = column.SQLServer;
        Database database = column.Database;

        SqlConnection sqlConnection = new SqlConnection("Data Source=" + sqlServer.Name + ";" + 
          (sqlServer.SSPI ? "Integrated Security=SSPI;" : "User Id=" + sqlServer.Login + ";Password=" + sqlServer.Password) +
          ";Initial Catalog=" + database.Name + ";");
        sqlConnection.Open();
        // object_id finds the table as the REFERENCES clause does, so tables of that name under
        // other owners are not matched.
        SqlCommand cmd = new SqlCommand("select sc.name from syscolumns sc where sc.id=object_id(@foreignKeyTable) and sc.xtype in (select xtype from systypes where name=@columnType) order by sc.name",sqlConnection);
        // A null table or type becomes an empty string so that a parameter value is always sent.
        // The query then matches no rows.
        cmd.Parameters.AddWithValue("@foreignKeyTable", column.ForeignKeyTable == null ? "" : column.ForeignKeyTable);
        // The type match goes through systypes: a column whose Type is "int" is offered only
        // columns whose xtype equals that of the type named int.
        cmd.Parameters.AddWithValue("@columnType", column.Type == null ? "" : column.Type);
        SqlDataReader dr = cmd.ExecuteReader();
        ArrayList arrayList = new ArrayList();
        while(dr.Read())
        {
          arrayList.Add(dr["name"].ToString());
        }
        dr.Close();
        sqlConnection.Close();
        if(arrayList.Count > 0)
        {
          // The names are copied into a string array, which is what StandardValuesCollection is
          // built from here.
          string[] columnNames = new string[arrayList.Count];
          int counter = 0;
          foreach(string item in arrayList)
          {
            columnNames[counter] = item;
            counter++;
          }
          return new StandardValuesCollection(columnNames);
        }
        else
        {
          return new StandardValuesCollection(new string[0]);
        }
      }
      else
      {
        return new StandardValuesCollection(new string[0]);
      }
    }
    /// <summary>
    /// Returning true makes the grid show a drop-down even when the list is empty.
    /// </summary>
    public override bool GetStandardValuesSupported(System.ComponentModel.ITypeDescriptorContext context)
    {
      return true;
    }
  }
} 
