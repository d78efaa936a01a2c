/*
 * Supplies the drop-down of data type names for Column.Type by querying the systypes catalog of
 * the column's database each time the grid asks for the list.
 */
namespace SQLSeverConsole 
{
  using System.Data.SqlClient;
  using System.Collections;
  using System.ComponentModel;
  using System.Windows.Forms;

  public class ColumnDataTypeConverter : StringConverter
  {
    public ColumnDataTypeConverter()
    { 
    }

    /// <summary>
    /// context.Instance is the object being edited. Anything other than a Column gets only the
    /// placeholder entry.
    /// </summary>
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
        // DISTINCT drops repeated type names, and the list comes back in alphabetical order.
        SqlCommand cmd = new SqlCommand("select distinct name from systypes order by name",sqlConnection);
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
          // The ArrayList is copied into a string array to build the StandardValuesCollection.
          string[] typeNames = new string[arrayList.Count];
          int counter = 0;
          foreach(string item in arrayList)
          {
            typeNames[counter] = item;
            counter++;
          }
          return new StandardValuesCollection(typeNames);
        }
        else
        {
          // One placeholder entry is returned instead of an empty list. It is offered like any
          // other value.
          return new StandardValuesCollection(new string[]{"No Types Available"});
        }
      }
      else
      {
        return new StandardValuesCollection(new string[]{"No Types Available"});
      }
    }
    /// <summary>
    /// Returning true makes the grid show a drop-down. Because GetStandardValuesExclusive is not
    /// overridden, the user can still type a name that is not in the list.
    /// </summary>
    public override bool GetStandardValuesSupported(System.ComponentModel.ITypeDescriptorContext context)
    {
      return true;
    }
  }
} 
