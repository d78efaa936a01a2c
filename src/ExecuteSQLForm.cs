/*
 * Runs whatever SQL the user types against one database and shows the first result in a read-only
 * grid. The caller must set SQLServer and Database before Execute is clicked, because the click
 * handler builds its connection string from their Name, SSPI, Login and Password members. Each
 * click opens a new connection and runs the whole text as one command. It loads the reader into a
 * DataTable bound to the grid. Any failure is shown in a message box, and the connection is closed
 * in every case.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace SQLSeverConsole
{
	/// <summary>
	/// Runs the typed SQL against the database and shows the rows it returns.
	/// </summary>
	public class ExecuteSQLForm : System.Windows.Forms.Form
	{
    public SQLServer     SQLServer;
    public Database      Database;

		private System.Windows.Forms.TextBox sqlTextBox;
		private System.Windows.Forms.Button executeButton;
		private System.Windows.Forms.DataGrid resultDataGrid;
		private System.ComponentModel.Container components = null;

		public ExecuteSQLForm()
		{
			InitializeComponent();
		}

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
		private void InitializeComponent()
		{
			this.sqlTextBox = new System.Windows.Forms.TextBox();
			this.executeButton = new System.Windows.Forms.Button();
			this.resultDataGrid = new System.Windows.Forms.DataGrid();
			((System.ComponentModel.ISupportInitialize)(this.resultDataGrid)).BeginInit();
			this.SuspendLayout();
			// 
			// sqlTextBox
			// 
			this.sqlTextBox.AcceptsReturn = true;
			this.sqlTextBox.AcceptsTab = true;
			this.sqlTextBox.Dock = System.Windows.Forms.DockStyle.Top;
			this.sqlTextBox.Multiline = true;
			this.sqlTextBox.Name = "sqlTextBox";
			this.sqlTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.sqlTextBox.Size = new System.Drawing.Size(520, 120);
			this.sqlTextBox.TabIndex = 0;
			this.sqlTextBox.Text = "";
			// 
			// executeButton
			// 
			this.executeButton.Dock = System.Windows.Forms.DockStyle.Top;
			this.executeButton.Name = "executeButton";
			this.executeButton.Size = new System.Drawing.Size(520, 23);
			this.executeButton.TabIndex = 1;
			this.executeButton.Text = "Execute";
			this.executeButton.Click += new System.EventHandler(this.executeButton_Click);
			// 
			// resultDataGrid
			// 
			this.resultDataGrid.DataMember = "";
			this.resultDataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.resultDataGrid.Name = "resultDataGrid";
			this.resultDataGrid.ReadOnly = true;
			this.resultDataGrid.TabIndex = 2;
			// 
			// ExecuteSQLForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(520, 360);
			this.Controls.Add(this.resultDataGrid);
			this.Controls.Add(this.executeButton);
			this.Controls.Add(this.sqlTextBox);
			this.Name = "ExecuteSQLForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Execute SQL";
			((System.ComponentModel.ISupportInitialize)(this.resultDataGrid)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		private void executeButton_Click(object sender, System.EventArgs e)
		{
			if (sqlTextBox.Text.Trim().Length == 0)
			{
				MessageBox.Show("Please enter the SQL to execute.");
				return;
			}
			// Picks Windows authentication when SSPI is set, otherwise a SQL login with user id
			// and password.
			SqlConnection conn = new SqlConnection("Data Source=" + SQLServer.Name + ";" + (SQLServer.SSPI ? "Integrated Security=SSPI;" : "User Id=" + SQLServer.Login + ";Password=" + SQLServer.Password) + ";Initial Catalog=" + Database.Name + ";");
			try
			{
				conn.Open();
				SqlDataReader reader = new SqlCommand(sqlTextBox.Text, conn).ExecuteReader();
				DataTable dt = new DataTable("Results");
				dt.Load(reader);
				resultDataGrid.DataSource = dt;
				// A result with columns is captioned by its row count; a statement returning no
				// columns, such as an UPDATE that changes 3 rows, shows "3 row(s) affected".
				resultDataGrid.CaptionText = dt.Columns.Count > 0 ? dt.Rows.Count + " row(s)" : reader.RecordsAffected + " row(s) affected";
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
			}
			finally
			{
				conn.Close();
			}
		}
	}
}
