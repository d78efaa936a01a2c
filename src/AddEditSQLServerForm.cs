/*
 * Dialog for entering one server's connection details, used both to add a server and to edit one.
 * The caller assigns SQLServer after construction. A server with a non-empty Name fills the fields
 * and switches the form to edit mode; otherwise the form stays in add mode. The save handler
 * checks the entries and writes them into that same SQLServer object before closing, so the caller
 * reads the result from the object it passed in.
 */
namespace SQLSeverConsole 
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;

  public class AddEditSQLServerForm : System.Windows.Forms.Form
  {
    #region Private Instance Variables

    /// <summary>
    /// The object being edited. Saving writes into it directly rather than into a copy.
    /// </summary>
    private SQLServer sqlServer;

    /// <summary>
    /// Add mode is the default until the SQLServer setter sees a named server. Only add mode runs
    /// the duplicate-name check.
    /// </summary>
    private bool isAdd = true;

    #endregion

    #region Public Properties

    public SQLServer SQLServer
    {
      get
      {
        return sqlServer;
      }
      set
      {
        // The value must not be null, because its Name is read at once. Setting
        // SSPICheckBox.Checked here fires SSPICheckBox_CheckedChanged when the value changes, so
        // an edited Windows-login server opens with the login boxes disabled.
        sqlServer = value;
        if (sqlServer.Name != null && sqlServer.Name.Length > 0)
        {
          this.serverNameTextBox.Text = sqlServer.Name;
          this.SSPICheckBox.Checked = sqlServer.SSPI;
          this.loginTextBox.Text = sqlServer.Login;
          this.passwordTextBox.Text = sqlServer.Password;
          // Filling both password boxes with the stored password lets the match check pass if the
          // user leaves them untouched.
          this.retypePasswordTextBox.Text = sqlServer.Password;
          this.isAdd = false;
          this.Text = "Edit SQL Server (" + sqlServer.Name + ")";
          this.saveButton.Text = "Update SQL Server Info";
        }
        else
        {
          this.isAdd = true;
          this.Text = "Add New SQL Server";
          this.saveButton.Text = "Add New SQL Server";
        }
      }
    }

    #endregion

    #region Public Instance Variables

    /// <summary>
    /// Must be set before saving in add mode, because the duplicate check enumerates it and casts
    /// each entry to SQLServer. Edit mode never reads it.
    /// </summary>
    public System.Collections.ArrayList SQLServersArrayList;

    #endregion

    #region UI Controls

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label serverNameLabel;
		private System.Windows.Forms.TextBox serverNameTextBox;
		private System.Windows.Forms.CheckBox SSPICheckBox;
		private System.Windows.Forms.TextBox loginTextBox;
		private System.Windows.Forms.Label loginLabel;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.TextBox retypePasswordTextBox;
		private System.Windows.Forms.Label retypePasswordlabel;
    private System.Windows.Forms.Button saveButton;

    #endregion

    public AddEditSQLServerForm()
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
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AddEditSQLServerForm));
      this.serverNameLabel = new System.Windows.Forms.Label();
      this.serverNameTextBox = new System.Windows.Forms.TextBox();
      this.SSPICheckBox = new System.Windows.Forms.CheckBox();
      this.loginTextBox = new System.Windows.Forms.TextBox();
      this.loginLabel = new System.Windows.Forms.Label();
      this.passwordTextBox = new System.Windows.Forms.TextBox();
      this.passwordLabel = new System.Windows.Forms.Label();
      this.retypePasswordTextBox = new System.Windows.Forms.TextBox();
      this.retypePasswordlabel = new System.Windows.Forms.Label();
      this.saveButton = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // serverNameLabel
      // 
      this.serverNameLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.serverNameLabel.Location = new System.Drawing.Point(8, 10);
      this.serverNameLabel.Name = "serverNameLabel";
      this.serverNameLabel.Size = new System.Drawing.Size(100, 16);
      this.serverNameLabel.TabIndex = 0;
      this.serverNameLabel.Text = "Server Name";
      // 
      // serverNameTextBox
      // 
      this.serverNameTextBox.Location = new System.Drawing.Point(96, 8);
      this.serverNameTextBox.Name = "serverNameTextBox";
      this.serverNameTextBox.Size = new System.Drawing.Size(272, 20);
      this.serverNameTextBox.TabIndex = 1;
      this.serverNameTextBox.Text = "";
      // 
      // SSPICheckBox
      // 
      this.SSPICheckBox.Font = new System.Drawing.Font("Tahoma", 8.25F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.SSPICheckBox.Location = new System.Drawing.Point(8, 40);
      this.SSPICheckBox.Name = "SSPICheckBox";
      this.SSPICheckBox.Size = new System.Drawing.Size(256, 24);
      this.SSPICheckBox.TabIndex = 2;
      this.SSPICheckBox.Text = "Windows Login (Integrated Security)";
      this.SSPICheckBox.CheckedChanged += new System.EventHandler(this.SSPICheckBox_CheckedChanged);
      // 
      // loginTextBox
      // 
      this.loginTextBox.Location = new System.Drawing.Point(120, 72);
      this.loginTextBox.Name = "loginTextBox";
      this.loginTextBox.Size = new System.Drawing.Size(248, 20);
      this.loginTextBox.TabIndex = 4;
      this.loginTextBox.Text = "";
      // 
      // loginLabel
      // 
      this.loginLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.loginLabel.Location = new System.Drawing.Point(8, 72);
      this.loginLabel.Name = "loginLabel";
      this.loginLabel.Size = new System.Drawing.Size(100, 16);
      this.loginLabel.TabIndex = 3;
      this.loginLabel.Text = "Login";
      // 
      // passwordTextBox
      // 
      this.passwordTextBox.Location = new System.Drawing.Point(120, 104);
      this.passwordTextBox.Name = "passwordTextBox";
      this.passwordTextBox.PasswordChar = '*';
      this.passwordTextBox.Size = new System.Drawing.Size(248, 20);
      this.passwordTextBox.TabIndex = 6;
      this.passwordTextBox.Text = "";
      // 
      // passwordLabel
      // 
      this.passwordLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.passwordLabel.Location = new System.Drawing.Point(8, 104);
      this.passwordLabel.Name = "passwordLabel";
      this.passwordLabel.Size = new System.Drawing.Size(100, 16);
      this.passwordLabel.TabIndex = 5;
      this.passwordLabel.Text = "Password";
      // 
      // retypePasswordTextBox
      // 
      this.retypePasswordTextBox.Location = new System.Drawing.Point(120, 136);
      this.retypePasswordTextBox.Name = "retypePasswordTextBox";
      this.retypePasswordTextBox.PasswordChar = '*';
      this.retypePasswordTextBox.Size = new System.Drawing.Size(248, 20);
      this.retypePasswordTextBox.TabIndex = 8;
      this.retypePasswordTextBox.Text = "";
      // 
      // retypePasswordlabel
      // 
      this.retypePasswordlabel.Font = new System.Drawing.Font("Tahoma", 8.25F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.retypePasswordlabel.Location = new System.Drawing.Point(8, 136);
      this.retypePasswordlabel.Name = "retypePasswordlabel";
      this.retypePasswordlabel.Size = new System.Drawing.Size(112, 16);
      this.retypePasswordlabel.TabIndex = 7;
      this.retypePasswordlabel.Text = "Retype Password";
      // 
      // saveButton
      // 
      this.saveButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.saveButton.Location = new System.Drawing.Point(98, 168);
      this.saveButton.Name = "saveButton";
      this.saveButton.Size = new System.Drawing.Size(180, 23);
      this.saveButton.TabIndex = 9;
      this.saveButton.Text = "Add New SQL Server";
      this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
      // 
      // AddEditSQLServerForm
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(376, 197);
      this.Controls.Add(this.saveButton);
      this.Controls.Add(this.retypePasswordTextBox);
      this.Controls.Add(this.retypePasswordlabel);
      this.Controls.Add(this.passwordTextBox);
      this.Controls.Add(this.passwordLabel);
      this.Controls.Add(this.loginTextBox);
      this.Controls.Add(this.loginLabel);
      this.Controls.Add(this.SSPICheckBox);
      this.Controls.Add(this.serverNameTextBox);
      this.Controls.Add(this.serverNameLabel);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "AddEditSQLServerForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Add New SQL Sever";
      this.ResumeLayout(false);

    }
    #endregion

    /// <summary>
    /// Disabling keeps the typed text but the save handler ignores these boxes while the box is
    /// checked.
    /// </summary>
    private void SSPICheckBox_CheckedChanged(object sender, System.EventArgs e)
    {
      if(SSPICheckBox.Checked)
      {
        this.loginTextBox.Enabled = false;
        this.passwordTextBox.Enabled = false;
        this.retypePasswordTextBox.Enabled = false;
      }
      else
      {
        this.loginTextBox.Enabled = true;
        this.passwordTextBox.Enabled = true;
        this.retypePasswordTextBox.Enabled = true;
      }
    }

    private void saveButton_Click(object sender, System.EventArgs e)
    {
      if (this.isAdd)
      {
        // Names are compared with exact, case-sensitive equality, so "srv" and "SRV" count as
        // different servers.
        foreach (SQLServer sqlServer in this.SQLServersArrayList)
        {
          if (sqlServer.Name == serverNameTextBox.Text)
          {
            System.Windows.Forms.MessageBox.Show("This server already exists.  Please enter another server name.");
            // Selecting the whole name means the user's next keystroke replaces it.
            serverNameTextBox.SelectionStart = 0;
            serverNameTextBox.SelectionLength = serverNameTextBox.Text.Length;
            serverNameTextBox.Focus();
            return;
          }
        }
      }
      if(!this.SSPICheckBox.Checked)
      {
        // Only the login must be non-empty. An empty password is accepted as long as the retyped
        // one is empty too.
        if(this.loginTextBox.Text.Length == 0)
        {
          System.Windows.Forms.MessageBox.Show("Please enter a login or check windows security.");
          this.loginTextBox.Focus();
          return;
        }

        if (this.passwordTextBox.Text != this.retypePasswordTextBox.Text)
        {
          System.Windows.Forms.MessageBox.Show("The passwords do not match.");
          // Both boxes are cleared so the user must type the password twice again.
          this.passwordTextBox.Text = "";
          this.retypePasswordTextBox.Text = "";
          this.passwordTextBox.Focus();
          return;
        }
        // With Windows login checked these two assignments are skipped, so the server keeps
        // whatever Login and Password it had before.
        this.sqlServer.Login = this.loginTextBox.Text;
        this.sqlServer.Password = this.passwordTextBox.Text;        
      }
      // Name and SSPI are written only once the entries pass the checks above, so a refused entry
      // leaves the server as it was.
      this.sqlServer.Name = this.serverNameTextBox.Text;
      this.sqlServer.SSPI = this.SSPICheckBox.Checked;
      this.Close();
    }
  }
} 
