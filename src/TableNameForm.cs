/*
 * Dialog that asks for a new table name and accepts it only when no sysobjects row in the chosen
 * database already has that name. The caller must set SQLServer and Database before OK is clicked,
 * because the click builds its connection from them; on success the entered text goes into
 * TableName and the form closes, so the caller reads TableName afterwards.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace SQLSeverConsole {
  /// <summary>
  /// Summary description for TableNameForm.
  /// </summary>
  public class TableNameForm : System.Windows.Forms.Form
  {
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.TextBox tableNameTextBox;
    private System.Windows.Forms.Button okButton;
    private System.ComponentModel.Container components = null;

    public SQLServer     SQLServer;
    public Database      Database;
    public string        TableName;

    public TableNameForm()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();

    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if (components != null) 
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
			this.label1 = new System.Windows.Forms.Label();
			this.tableNameTextBox = new System.Windows.Forms.TextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(72, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Table Name:";
			// 
			// tableNameTextBox
			// 
			this.tableNameTextBox.Location = new System.Drawing.Point(80, 14);
			this.tableNameTextBox.Name = "tableNameTextBox";
			this.tableNameTextBox.Size = new System.Drawing.Size(272, 20);
			this.tableNameTextBox.TabIndex = 1;
			this.tableNameTextBox.Text = "";
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(147, 48);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 2;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// TableNameForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(368, 77);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.tableNameTextBox);
			this.Controls.Add(this.label1);
			this.Name = "TableNameForm";
			this.Text = "Get Table Name";
			this.ResumeLayout(false);

		}
    #endregion

		private void okButton_Click(object sender, System.EventArgs e) {
			// An empty name is rejected before any connection is opened, and the form stays open.
			if (tableNameTextBox.Text.Length == 0) {
				MessageBox.Show("Please enter a table name.");
				return;
			}
			// Check data entry
			SQLServer			server = this.SQLServer;
			Database			database = this.Database;
			// With SSPI set, integrated security is used and Login and Password are left out;
			// Initial Catalog limits the lookup to this database.
			SqlConnection       conn = new SqlConnection("Data Source=" + server.Name + ";" + (server.SSPI ? "Integrated Security=SSPI;" : "User Id=" + server.Login + ";Password=" + server.Password) + ";Initial Catalog=" + database.Name + ";");
      conn.Open();
		  SqlCommand			  cmd = new SqlCommand("select * from sysobjects where name=@name", conn);
      cmd.Parameters.AddWithValue("@name", tableNameTextBox.Text);
      SqlDataReader       dr = cmd.ExecuteReader();

      // Any row means an object of any type already uses the name, so the box is cleared and
      // TableName stays unset.
      if (dr.Read()) {
        MessageBox.Show("This name is already in use in the database.  Please enter another name for the table.");
        tableNameTextBox.Text = "";
        dr.Close();
        conn.Close();
        return;
      }
      dr.Close();
      conn.Close();
      TableName = tableNameTextBox.Text;
      this.Close();
    }
  }
}
