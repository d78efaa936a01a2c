/*
 * Lets the user choose a new owner for a database object from the roles and users of that object's
 * database, then applies the change on the server. DatabaseObject must be set before the form
 * loads. It is read by reflection, so any type with public fields named Database, Name and
 * OwnerName works. Load fills the list and preselects the current owner. The button runs
 * sp_changeobjectowner and reports success by setting DialogResult to Yes.
 */
namespace SQLSeverConsole 
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Reflection;
	using System.Data;
	using System.Data.SqlClient;

  public class ChangeObjectOwnerForm : System.Windows.Forms.Form
  {
    #region Public Instance Variables

    /// <summary>
    /// Read only through Type.GetField, which finds public fields, so properties with these names
    /// would not be found.
    /// </summary>
    public object DatabaseObject;

    #endregion

    #region UI Controls

    private System.ComponentModel.Container components = null;
		private System.Windows.Forms.ComboBox databaseRolesAndUsersComboBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button changeOwnerButton;

    #endregion

    public ChangeObjectOwnerForm()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
    }

    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ChangeObjectOwnerForm));
      this.databaseRolesAndUsersComboBox = new System.Windows.Forms.ComboBox();
      this.label1 = new System.Windows.Forms.Label();
      this.changeOwnerButton = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // databaseRolesAndUsersComboBox
      // 
      this.databaseRolesAndUsersComboBox.Location = new System.Drawing.Point(104, 8);
      this.databaseRolesAndUsersComboBox.Name = "databaseRolesAndUsersComboBox";
      this.databaseRolesAndUsersComboBox.Size = new System.Drawing.Size(232, 21);
      this.databaseRolesAndUsersComboBox.TabIndex = 0;
      // 
      // label1
      // 
      this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.label1.Location = new System.Drawing.Point(8, 8);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(88, 23);
      this.label1.TabIndex = 1;
      this.label1.Text = "Roles && Users:";
      // 
      // changeOwnerButton
      // 
      this.changeOwnerButton.Location = new System.Drawing.Point(116, 40);
      this.changeOwnerButton.Name = "changeOwnerButton";
      this.changeOwnerButton.Size = new System.Drawing.Size(112, 23);
      this.changeOwnerButton.TabIndex = 2;
      this.changeOwnerButton.Text = "Change Owner";
      this.changeOwnerButton.Click += new System.EventHandler(this.changeOwnerButton_Click);
      // 
      // ChangeObjectOwnerForm
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
      this.ClientSize = new System.Drawing.Size(344, 69);
      this.Controls.Add(this.changeOwnerButton);
      this.Controls.Add(this.databaseRolesAndUsersComboBox);
      this.Controls.Add(this.label1);
      this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "ChangeObjectOwnerForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Change Owner";
      this.Load += new System.EventHandler(this.ChangeObjectOwnerForm_Load);
      this.ResumeLayout(false);

    }
    #endregion

    private void ChangeObjectOwnerForm_Load(object sender, System.EventArgs e)
    {
      Type t = this.DatabaseObject.GetType();

      FieldInfo databaseFieldInfo = t.GetField("Database");
      Database database = (Database)databaseFieldInfo.GetValue(this.DatabaseObject);

      this.databaseRolesAndUsersComboBox.Items.Clear();

      // The Role and User objects themselves are added, and the combo box shows each one by its
      // ToString text.
      foreach (Role role in database.RolesArrayList)
      {
        this.databaseRolesAndUsersComboBox.Items.Add(role);
      }
      foreach(User user in database.UsersArrayList)
      {
        this.databaseRolesAndUsersComboBox.Items.Add(user);
      }

      FieldInfo ownerNameFieldInfo = t.GetField("OwnerName");
      string ownerName = (string)ownerNameFieldInfo.GetValue(this.DatabaseObject);
      bool foundOwner = false;
      object ownerObject = null;

      // Roles are searched before users. If a role and a user share the owner's name, the role is
      // preselected.
      foreach(Role role in database.RolesArrayList)
      {
        if (role.Name == ownerName)
        {
          ownerObject = role;
          foundOwner = true;
          break;
        }
      }
      if(!foundOwner)
      {
        foreach(User user in database.UsersArrayList)
        {
          if(user.Name == ownerName)
          {
            ownerObject = user;
            foundOwner = true;
            break;
          }
        }
      }

      // When no role or user matches, nothing is preselected and the click handler asks the user
      // to pick one.
      if(foundOwner && ownerObject != null)
      {
        this.databaseRolesAndUsersComboBox.SelectedItem = ownerObject;
      }
    }

    private void changeOwnerButton_Click(object sender, System.EventArgs e)
    {
      if(this.databaseRolesAndUsersComboBox.SelectedItem != null)
      {
        Type t = this.DatabaseObject.GetType();
        FieldInfo nameFieldInfo = t.GetField("Name");
        string objectName = (string)nameFieldInfo.GetValue(this.DatabaseObject);

        FieldInfo ownerNameFieldInfo = t.GetField("OwnerName");
        string ownerName = (string)ownerNameFieldInfo.GetValue(this.DatabaseObject);
        
        // The chosen Role or User is also read by reflection, so it needs public Name and Database
        // fields.
        object newOwner = this.databaseRolesAndUsersComboBox.SelectedItem;
        Type newOwnerType = newOwner.GetType();
        FieldInfo newOwnerNameFieldInfo = newOwnerType.GetField("Name");
        string newOwnerName = (string)newOwnerNameFieldInfo.GetValue(newOwner);
        
        // Picking the current owner changes nothing. Setting DialogResult to None keeps a modal
        // dialog open.
        if(ownerName == newOwnerName)
        {
          System.Windows.Forms.MessageBox.Show("Please select a new role or user.", "SQL Server Commander");
          this.DialogResult = DialogResult.None;
          return;
        }
        
        // The connection targets the database recorded on the chosen role or user.
        FieldInfo databaseFieldInfo = newOwnerType.GetField("Database");
        Database database = (Database)databaseFieldInfo.GetValue(newOwner);

        SQLServer sqlServer = database.SQLServer;
        // For server "srv", login "u1", password "x" and database "db1" without Windows login, the
        // string becomes "Data Source=srv;User Id=u1;Password=x;Initial Catalog=db1;".
        SqlConnection scon = new SqlConnection("Data Source=" + sqlServer.Name + ";" + 
          (sqlServer.SSPI ? "Integrated Security=SSPI;" : "User Id=" + sqlServer.Login + ";Password=" + sqlServer.Password) +
          ";Initial Catalog=" + database.Name + ";");
        scon.Open();
        SqlCommand scom = new SqlCommand("sp_changeobjectowner", scon);
        scom.CommandType = CommandType.StoredProcedure;
        // The object name and owner name are passed as parameters, not spliced into command text.
        scom.Parameters.AddWithValue("@objname", objectName);
        scom.Parameters.AddWithValue("@newowner", newOwnerName);
        scom.ExecuteNonQuery();
        scon.Close();

        // Yes tells the caller that the owner changed on the server.
        this.DialogResult = DialogResult.Yes;
        this.Close();
      }
      else
      {
        System.Windows.Forms.MessageBox.Show("Please select a new role or user.", "SQL Server Commander");
        this.DialogResult = DialogResult.None;
        return;
      }
    }
  }
} 
