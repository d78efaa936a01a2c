/*
 * Lets the user define a table's columns and create the table on the server. Setting Table asks
 * for a name until one is given, fills a read-only grid with each column's name, type and length,
 * and selects the first column in the property grid. The toolbar adds or deletes columns, switches
 * between the grid and the generated SQL, and runs that SQL. currentColumn is the index shared by
 * the grid row, the property grid selection and the column list, so each handler that changes the
 * list resets it and rebuilds the grid. Create Table runs whatever text the SQL box holds, so
 * ShowSQL must run first.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Text;

namespace SQLSeverConsole
{
	public class CreateTableForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ToolBar toolBar1;
		private System.Windows.Forms.ToolBarButton addColumnToolBarButton;
		private System.Windows.Forms.ToolBarButton showSQLToolBarButton;
		private System.Windows.Forms.ToolBarButton createTableToolBarButton;
		private System.Windows.Forms.ToolBarButton deleteColumnToolBarButton;
		private System.Windows.Forms.PropertyGrid propertyGrid;
		private System.ComponentModel.IContainer components;

		Table tbl;
		/// <summary>
		/// Index into tbl.ColumnsArrayList of the column shown in the property grid.
		/// </summary>
		int currentColumn = 0;
		/// <summary>
		/// Existing (not new) columns removed by Delete Column are added here; this form only adds
		/// to it.
		/// </summary>
		ArrayList arlDroppedColumns = new ArrayList();
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.DataGrid mainDataGrid;
		private System.Windows.Forms.TextBox mainTextBox;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.ToolBarButton showGridToolBarButton;
		private System.Windows.Forms.ImageList imageList;

		public Table Table
		{
			get
			{
				return tbl;
			}
			set
			{	
				tbl = value;

				//Prompt for table name if table name is blank
				if(tbl.Name.Length == 0)
				{
					// Closing the name dialog without a name just opens it again.
					while(tbl.Name.Length == 0)
					{
						TableNameForm tnf = new TableNameForm();
						tnf.SQLServer = tbl.SQLServer;
						tnf.Database = tbl.Database;
						tnf.ShowDialog();
						tbl.Name = tnf.TableName;
					}
				}

                System.Data.DataTable dt = new System.Data.DataTable("Columns");
		        dt.Columns.Add(new System.Data.DataColumn("Name"));
		        dt.Columns.Add(new System.Data.DataColumn("Type"));
		        dt.Columns.Add(new System.Data.DataColumn("Length"));

				foreach(Column c in tbl.ColumnsArrayList)
				{
			        System.Data.DataRow dr = dt.NewRow();
					dr["Name"] = c.Name;
					dr["Type"] = c.Type;
					dr["Length"] = c.Length;

					dt.Rows.Add(dr);
				}
				mainDataGrid.DataSource = dt;

				// With no columns, the property grid selection and currentColumn keep their
				// earlier values.
				if(tbl.ColumnsArrayList.Count > 0)
				{
					propertyGrid.SelectedObject = tbl.ColumnsArrayList[0];
					currentColumn = 0;
				}
			}
		}

		public CreateTableForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			propertyGrid.Visible = true;
			propertyGrid.Dock = DockStyle.Left;

			mainDataGrid.Visible = true;
			mainTextBox.Visible = false;
			mainDataGrid.Dock = DockStyle.Fill;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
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
	        this.components = new System.ComponentModel.Container();
	        System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof (CreateTableForm));
	        this.toolBar1 = new System.Windows.Forms.ToolBar();
	        this.addColumnToolBarButton = new System.Windows.Forms.ToolBarButton();
	        this.deleteColumnToolBarButton = new System.Windows.Forms.ToolBarButton();
	        this.showSQLToolBarButton = new System.Windows.Forms.ToolBarButton();
	        this.showGridToolBarButton = new System.Windows.Forms.ToolBarButton();
	        this.createTableToolBarButton = new System.Windows.Forms.ToolBarButton();
	        this.propertyGrid = new System.Windows.Forms.PropertyGrid();
	        this.panel1 = new System.Windows.Forms.Panel();
	        this.mainTextBox = new System.Windows.Forms.TextBox();
	        this.mainDataGrid = new System.Windows.Forms.DataGrid();
	        this.splitter1 = new System.Windows.Forms.Splitter();
	        this.imageList = new System.Windows.Forms.ImageList(this.components);
	        this.panel1.SuspendLayout();
	        ((System.ComponentModel.ISupportInitialize) (this.mainDataGrid)).BeginInit();
	        this.SuspendLayout();
	        //
	        // toolBar1
	        //
	        this.toolBar1.Buttons.AddRange(
	            new System.Windows.Forms.ToolBarButton[] {
	                this.addColumnToolBarButton,
	                this.deleteColumnToolBarButton,
	                this.showSQLToolBarButton,
	                this.showGridToolBarButton,
	                this.createTableToolBarButton
	            }
	        );
	        this.toolBar1.ButtonSize = new System.Drawing.Size(16, 16);
	        this.toolBar1.DropDownArrows = true;
	        this.toolBar1.ImageList = this.imageList;
	        this.toolBar1.Location = new System.Drawing.Point(0, 0);
	        this.toolBar1.Name = "toolBar1";
	        this.toolBar1.ShowToolTips = true;
	        this.toolBar1.Size = new System.Drawing.Size(752, 24);
	        this.toolBar1.TabIndex = 0;
	        this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
	        //
	        // addColumnToolBarButton
	        //
	        this.addColumnToolBarButton.ImageIndex = 0;
	        this.addColumnToolBarButton.Text = "+";
	        this.addColumnToolBarButton.ToolTipText = "Add Column";
	        //
	        // deleteColumnToolBarButton
	        //
	        this.deleteColumnToolBarButton.ImageIndex = 1;
	        this.deleteColumnToolBarButton.ToolTipText = "Delete Column";
	        //
	        // showSQLToolBarButton
	        //
	        this.showSQLToolBarButton.ImageIndex = 3;
	        this.showSQLToolBarButton.ToolTipText = "Show SQL";
	        //
	        // showGridToolBarButton
	        //
	        this.showGridToolBarButton.ImageIndex = 4;
	        this.showGridToolBarButton.ToolTipText = "Show Grid";
	        //
	        // createTableToolBarButton
	        //
	        this.createTableToolBarButton.ImageIndex = 2;
	        this.createTableToolBarButton.ToolTipText = "Create Table";
	        //
	        // propertyGrid
	        //
	        this.propertyGrid.CommandsVisibleIfAvailable = true;
	        this.propertyGrid.Dock = System.Windows.Forms.DockStyle.Left;
	        this.propertyGrid.LargeButtons = false;
	        this.propertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
	        this.propertyGrid.Location = new System.Drawing.Point(488, 24);
	        this.propertyGrid.Name = "propertyGrid";
	        this.propertyGrid.Size = new System.Drawing.Size(264, 249);
	        this.propertyGrid.TabIndex = 7;
	        this.propertyGrid.Text = "PropertyGrid";
	        this.propertyGrid.ViewBackColor = System.Drawing.SystemColors.Window;
	        this.propertyGrid.ViewForeColor = System.Drawing.SystemColors.WindowText;
	        this.propertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propertyGrid_PropertyValueChanged);
	        //
	        // panel1
	        //
	        this.panel1.Controls.Add(this.mainTextBox);
	        this.panel1.Controls.Add(this.mainDataGrid);
	        this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
	        this.panel1.Location = new System.Drawing.Point(0, 24);
	        this.panel1.Name = "panel1";
	        this.panel1.Size = new System.Drawing.Size(488, 249);
	        this.panel1.TabIndex = 8;
	        //
	        // mainTextBox
	        //
	        this.mainTextBox.AcceptsReturn = true;
	        this.mainTextBox.AcceptsTab = true;
	        this.mainTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
	        this.mainTextBox.Location = new System.Drawing.Point(280, 64);
	        this.mainTextBox.Multiline = true;
	        this.mainTextBox.Name = "mainTextBox";
	        this.mainTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
	        this.mainTextBox.Size = new System.Drawing.Size(128, 56);
	        this.mainTextBox.TabIndex = 7;
	        this.mainTextBox.Text = "";
	        this.mainTextBox.Visible = false;
	        this.mainTextBox.WordWrap = false;
	        //
	        // mainDataGrid
	        //
	        this.mainDataGrid.AllowSorting = false;
	        this.mainDataGrid.DataMember = "";
	        this.mainDataGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
	        this.mainDataGrid.Location = new System.Drawing.Point(60, 48);
	        this.mainDataGrid.Name = "mainDataGrid";
	        this.mainDataGrid.ReadOnly = true;
	        this.mainDataGrid.Size = new System.Drawing.Size(200, 96);
	        this.mainDataGrid.TabIndex = 2;
	        this.mainDataGrid.Click += new System.EventHandler(this.mainDataGrid_Click);
	        this.mainDataGrid.CurrentCellChanged += new System.EventHandler(this.mainDataGrid_CurrentCellChanged);
	        //
	        // splitter1
	        //
	        this.splitter1.Dock = System.Windows.Forms.DockStyle.Left;
	        this.splitter1.Location = new System.Drawing.Point(485, 24);
	        this.splitter1.Name = "splitter1";
	        this.splitter1.Size = new System.Drawing.Size(3, 249);
	        this.splitter1.TabIndex = 9;
	        this.splitter1.TabStop = false;
	        //
	        // imageList
	        //
	        this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
	        this.imageList.ImageSize = new System.Drawing.Size(12, 12);
	        this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer) (resources.GetObject("imageList.ImageStream")));
	        this.imageList.TransparentColor = System.Drawing.Color.Transparent;
	        //
	        // CreateTableForm
	        //
	        this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
	        this.ClientSize = new System.Drawing.Size(752, 273);
	        this.Controls.Add(this.splitter1);
	        this.Controls.Add(this.panel1);
	        this.Controls.Add(this.propertyGrid);
	        this.Controls.Add(this.toolBar1);
	        this.Name = "CreateTableForm";
	        this.Text = "CreateTableForm";
	        this.panel1.ResumeLayout(false);
	        ((System.ComponentModel.ISupportInitialize) (this.mainDataGrid)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if(e.Button == addColumnToolBarButton)
			{
				// The column gets the server and database so the foreign key converter can query
				// tables. IsNewColumn keeps a later delete from recording it as dropped.
				Column c = new Column();
				c.SQLServer = tbl.SQLServer;
				c.Database = tbl.Database;
				c.IsNewColumn = true;

				propertyGrid.SelectedObject = c;
				tbl.ColumnsArrayList.Add(c);
				currentColumn = tbl.ColumnsArrayList.Count-1;

				SyncDataGridWithPropertyGrid();

				return;
			}

			if(e.Button == deleteColumnToolBarButton)
			{				
				// Deletes only when currentColumn is a valid index.
				if(tbl.ColumnsArrayList.Count > 0 && tbl.ColumnsArrayList.Count > currentColumn)		
				{	
					Column colC = (Column) tbl.ColumnsArrayList[currentColumn];
					if (colC.IsNewColumn == false)
					{
						arlDroppedColumns.Add(colC);
					}
				    tbl.ColumnsArrayList.RemoveAt(currentColumn);

					// Moves to the previous row. Deleting row 0 of 3 gives -1, which is clamped to
					// 0, the row that was formerly row 1.
					currentColumn--;
					if(currentColumn < 0)
					{
						currentColumn = 0;
					}

					if(tbl.ColumnsArrayList.Count > 0 && tbl.ColumnsArrayList.Count > currentColumn)		
  					{	
						propertyGrid.SelectedObject = tbl.ColumnsArrayList[currentColumn];
					}
					else
					{
						// If the list became empty, a blank column is added so there is always a
						// column to edit.
						Column c = new Column();
						c.Database = tbl.Database;
						c.SQLServer = tbl.SQLServer;
						c.IsNewColumn = true;

						propertyGrid.SelectedObject = c;
						tbl.ColumnsArrayList.Add(c);
						currentColumn = tbl.ColumnsArrayList.Count-1;
						SyncDataGridWithPropertyGrid();
					}						                       

					SyncDataGridWithPropertyGrid();
					mainDataGrid.Select(currentColumn);
				}
				return;
			}

			if(e.Button == showSQLToolBarButton)
			{
				ShowSQL();
				return;
			}

			if(e.Button == showGridToolBarButton)
			{
				mainTextBox.Visible = false;
				mainDataGrid.Dock = DockStyle.Fill;
				mainDataGrid.Visible = true;
				return;
			}

			if(e.Button == createTableToolBarButton)
			{
				//If text box is empty, the sql has not been compiled
				if(mainTextBox.Text.Length <= 0)
				{
					MessageBox.Show("You have to first compile the SQL.");
					ShowSQL();
					return;
				}

				//If compiled sql, ask them if they want to create the table
				if(MessageBox.Show("Are you sure you want to create this table?", "Create Table", MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					SQLServer srv = tbl.SQLServer;
					Database db = tbl.Database;

					SqlConnection cn = new SqlConnection
						("Data Source=" + srv.Name + ";" + 
						(srv.SSPI ? "Integrated Security=SSPI;" : "User Id=" + srv.Login + ";Password=" + srv.Password) 
						+ ";Initial Catalog=" + db.Name + ";");
					cn.Open();

					// Matches any object with this name, whatever its type or owner.
					SqlCommand cmd = new SqlCommand("select * from sysobjects where name=@name", cn);
					cmd.Parameters.AddWithValue("@name", tbl.Name);
					SqlDataReader dr = cmd.ExecuteReader();

					//Check if table already exists
					if(dr.Read())
					{
						// The reader must be closed before the connection runs another command.
						// The later commands take no parameters.
						dr.Close();
						cmd.Parameters.Clear();

						if(MessageBox.Show("The table already exists.  Do you wish to drop it? ALL DATA WILL BE LOST!!!", "Create Table", MessageBoxButtons.YesNo) == DialogResult.Yes)
						{
							try
							{
								// The name is bracket-quoted with each ] doubled, so a]b becomes
								// [a]]b]. The owner and a dot are prefixed only when an owner is
								// set.
								cmd.CommandText = "drop table " + tbl.OwnerName + (tbl.OwnerName.Length > 0 ? "." : "") + "[" + tbl.Name.Replace("]", "]]") + "]";
								cmd.ExecuteNonQuery();

								cn.Close();
								cn.Open();

								cmd.CommandText = mainTextBox.Text;
								cmd.ExecuteNonQuery();
							}
							catch(Exception caught)
							{
								MessageBox.Show(caught.Message);
							}
						}
					}
					else 
					{
						dr.Close();
						cmd.Parameters.Clear();

						cmd.CommandText = mainTextBox.Text;
						cmd.ExecuteNonQuery();
					}

					cn.Close();
				}

				return;
			}
		}

		/// <summary>
		/// Builds a CREATE TABLE statement from the column list and shows it in place of the grid.
		/// Each column line holds the name and type, then (precision, scale) for numeric/decimal or
		/// (length) for HasLength types, then DEFAULT, ROWGUIDCOL, IDENTITY, nullability and
		/// REFERENCES, and ends with ",\r\n".
		/// </summary>
		private void ShowSQL()
		{
			bool hasPK = false;
			StringBuilder sb = new StringBuilder();

			sb.Append("Create Table " + tbl.OwnerName + (tbl.OwnerName.Length > 0 ? "." : "") + "[" + tbl.Name.Replace("]", "]]") + "]\r\n");
			sb.Append("(\r\n");				
				
			foreach(Column c in tbl.ColumnsArrayList)
			{			
				if(c.IsPrimaryKey)
				{
					hasPK = true;
				}

				if(c.Type == "numeric" || c.Type == "decimal")
				{
					sb.Append("\t" + c.Name + " " + c.Type + "(" + c.Precision + ", " + c.Scale + ") ");
				}
				else if(this.HasLength(c.Type))
				{
					sb.Append("\t" + c.Name + " " + c.Type + "(" + c.Length + ") ");
				}
				else
				{
					sb.Append("\t" + c.Name + " " + c.Type + " ");
				}

				if(c.Default.Length > 0)
				{
					sb.Append("DEFAULT " + c.Default + " ");
				}

				if(c.IsRowGUID)
				{
					sb.Append("ROWGUIDCOL ");
				}

				if(c.IsIdentity)
				{
					sb.Append("IDENTITY (" + c.IdentitySeed + ", " + c.IdentityIncrement + ") NOT FOR REPLICATION ");
				}

				// Primary key columns are always NOT NULL, whatever AllowsNulls says.
				if(c.IsPrimaryKey)
				{
					sb.Append("NOT NULL ");
				}
				else
				{
					sb.Append((c.AllowsNulls ? "NULL " : "NOT NULL "));
				}

				if(c.ForeignKeyTable.Length > 0 && c.ForeignKeyColumn.Length > 0)
				{
					sb.Append("REFERENCES " + c.ForeignKeyTable + "(" + c.ForeignKeyColumn + ") ");
				}

				sb.Append(",\r\n");
			}
			// One table-level key is added, named after the table with a _PK suffix, listing the
			// key columns in list order.
			if(hasPK)
			{
				sb.Append("\tCONSTRAINT [" + tbl.Name.Replace("]", "]]") + "_PK] PRIMARY KEY (");
				foreach(Column c in tbl.ColumnsArrayList)
				{
					if(c.IsPrimaryKey)
					{
						sb.Append(c.Name + ", ");
					}
				}
				// Drops the ", " after the last key column.
				sb.Remove(sb.Length - 2, 2);
				
				sb.Append("),\r\n");
			}
            // The text ends with ",\r\n", so removing one character at Length-3 deletes that
            // trailing comma and keeps the line break.
            sb.Remove(sb.Length - 3, 1);
			
			sb.Append(")\r\n");

			mainTextBox.Dock = DockStyle.Fill;
			mainTextBox.Text = sb.ToString();
			mainTextBox.Visible = true;
			mainDataGrid.Visible = false;
		}
		/// <summary>
		/// Returns true only for the six types that take a single length argument; numeric and
		/// decimal are handled separately.
		/// </summary>
		private bool HasLength(string Type)
		{
			
			switch(Type)
			{
				case "char":
				case "varchar":
				case "nchar":
				case "nvarchar":
				case "binary":
				case "varbinary":
					return true;
			}

			return false;
		}

		/// <summary>
		/// Rebuilds the grid's data table from the column list and reselects currentColumn's row,
		/// so it must run after any change to the list or to a shown property.
		/// </summary>
		private void SyncDataGridWithPropertyGrid()
		{
		    System.Data.DataTable dt = new System.Data.DataTable("Columns");
		    dt.Columns.Add(new System.Data.DataColumn("Name"));
		    dt.Columns.Add(new System.Data.DataColumn("Type"));
		    dt.Columns.Add(new System.Data.DataColumn("Length"));

			foreach(Column c in tbl.ColumnsArrayList)
			{
			    System.Data.DataRow dr = dt.NewRow();
				dr["Name"] = c.Name;
				dr["Type"] = c.Type;
				dr["Length"] = c.Length;
				dt.Rows.Add(dr);
			}
			mainDataGrid.DataSource = dt;

			mainDataGrid.Select(currentColumn);
		}

		private void mainDataGrid_CurrentCellChanged(object sender, System.EventArgs e)
		{
			// The grid row number is used directly as the list index, which relies on grid rows
			// staying in list order; sorting is disabled.
			currentColumn = mainDataGrid.CurrentCell.RowNumber;
			propertyGrid.SelectedObject = tbl.ColumnsArrayList[currentColumn];
		}

		private void propertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
		{
			switch(e.ChangedItem.PropertyDescriptor.Name)
			{
		        // The old foreign key column belongs to the previous table, so it is cleared.
		        // Setting SelectedObject again makes the grid show the cleared value.
		        case "ForeignKeyTable":
					((Column) tbl.ColumnsArrayList[currentColumn]).ForeignKeyColumn = "";	
					propertyGrid.SelectedObject = tbl.ColumnsArrayList[currentColumn];
					break;
				// Only these three properties appear in the data grid, so other changes need no
				// rebuild.
				case "Name":
				case "Type":
				case "Length":
					SyncDataGridWithPropertyGrid();
					break;
			}
		}

		/// <summary>
		/// Keeps currentColumn and the property grid in step with the clicked row, like
		/// CurrentCellChanged.
		/// </summary>
		private void mainDataGrid_Click(object sender, System.EventArgs e)
		{
			currentColumn = mainDataGrid.CurrentCell.RowNumber;
			propertyGrid.SelectedObject = tbl.ColumnsArrayList[currentColumn];
		}

	}
}
