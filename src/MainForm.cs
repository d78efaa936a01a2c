using System;
using System.Drawing;
using System.Collections;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data;
using System.Reflection;
using System.Resources;
using Microsoft.Win32;
using System.Drawing.Printing;
using System.Security.Cryptography;
using System.Text;

namespace SQLSeverConsole
{
	public class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Bit flags for the native PlaySound call, combined with bitwise OR. This form only passes
		/// SND_ASYNC | SND_FILENAME, so the call returns at once and treats the string as a path to
		/// a sound file.
		/// </summary>
		[Flags]
		public enum SoundFlags : int 
		{
			SND_SYNC           = 0x0000,  /* play synchronously (default) */
			SND_ASYNC          = 0x0001,  /* play asynchronously */
			SND_NODEFAULT      = 0x0002,  /* silence not default, if sound not found */
			SND_MEMORY         = 0x0004,  /* pszSound points to a memory file */
			SND_LOOP           = 0x0008,  /* loop the sound until next sndPlaySound */
			SND_NOSTOP         = 0x0010,  /* don't stop any currently playing sound */
			SND_NOWAIT     = 0x00002000, /* don't wait if the driver is busy */
			SND_ALIAS      = 0x00010000, /* name is a registry alias */
			SND_ALIAS_ID   = 0x00110000, /* alias is a predefined ID */
			SND_FILENAME   = 0x00020000, /* name is file name */
			SND_RESOURCE   = 0x00040004, /* name is resource name or atom */
		}
		/// <summary>
		/// Imported from the Windows multimedia library. PlayTheSound ignores the bool result, so a
		/// file that cannot be played is simply silent.
		/// </summary>
		[DllImport("winmm.dll", SetLastError=true)]
		private static extern bool PlaySound(string pszSound, IntPtr hMod, SoundFlags sf);
		/// <summary>
		/// Flipped by the sound menu item; while false, PlayTheSound returns without touching the
		/// native call.
		/// </summary>
		private bool isSoundEnabled = true;
		/// <summary>
		/// Set by the constructor to the folder one level above the system folder, and both sound
		/// file paths are built beneath it as media\chimes.wav and media\start.wav.
		/// </summary>
		private string windowsSystemDirectoryPath;
		/// <summary>
		/// This flag and hasStart are checked once in the constructor, so a sound file added or
		/// removed while the form is open is not noticed until the next start.
		/// </summary>
		private bool hasChime;
		private bool hasStart;
		/// <summary>
		/// Every saved server read from the registry or added since. The same list is handed to the
		/// add/edit dialog, and Delete removes from it; the tree nodes under the root are kept in
		/// step by separate code, not bound to this list.
		/// </summary>
		private ArrayList SQLServersArrayList = new ArrayList();
		/// <summary>
		/// Last layout code given to ToggleDataGridTextBoxVisibility other than -1, so a resize can
		/// repeat it. It starts at 0, the text-box layout.
		/// </summary>
		private int lastNumGridsToDisplay;
		private System.Windows.Forms.ContextMenu mainContextMenu;
		private System.Windows.Forms.MenuItem addNewSQLServerContextMenuItem;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem fileMainMenuItem;
		private System.Windows.Forms.MenuItem addNewSQLServerMainMenuItem;
		private System.Windows.Forms.MenuItem editSQLServerPropertiesContextMenuItem;
		private System.Windows.Forms.MenuItem editSQLServerPropertiesMainMenuItem;
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.MenuItem copyStoredProcedureToClipboardMainMenuItem;
		private System.Windows.Forms.MenuItem copyStoredProcedureToClipboardContextMenuItem;
		private System.Windows.Forms.MenuItem refreshMainMenuItem;
		private System.Windows.Forms.MenuItem refreshContextMenuItem;
		private System.Windows.Forms.MenuItem helpMainMenuItem;
		private System.Windows.Forms.MenuItem aboutMainMenuItem;
		private System.Windows.Forms.MenuItem deleteMainMenuItem;
		private System.Windows.Forms.MenuItem deleteContextMenuItem;
		private System.Windows.Forms.MenuItem soundMainMenuItem;
		private System.Windows.Forms.MenuItem changeObjectOwnerMainMenuItem;
		private System.Windows.Forms.MenuItem changeObjectOwnerContextMenuItem;
		private System.Windows.Forms.MenuItem createTableMainMenuItem;
		private System.Windows.Forms.MenuItem createTableContextMenuItem;
		private System.Windows.Forms.ToolBar toolBar1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.TreeView mainTreeView;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel mainPanel;
		private System.Windows.Forms.DataGrid mainDataGrid4;
		private System.Windows.Forms.DataGrid mainDataGrid3;
		private System.Windows.Forms.DataGrid mainDataGrid2;
		private System.Windows.Forms.TextBox mainTextBox;
		private System.Windows.Forms.DataGrid mainDataGrid1;
		private System.Windows.Forms.ToolBarButton addSQLServerButton;
		private System.Windows.Forms.MenuItem editTableMainMenuItem;
		private System.Windows.Forms.MenuItem editTableContextMenuItem;
		private System.Windows.Forms.MenuItem executeSQLMainMenuItem;
		private System.ComponentModel.IContainer components;

		public MainForm()
		{
			// Must run before the registry load, because it creates the "SQL Servers" root node
			// that the loop below reaches as Nodes[0].
			InitializeComponent();
			try
			{
				windowsSystemDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
				// Cuts at the last backslash to reach the parent folder, e.g. X:\Windows\System32
				// becomes X:\Windows. With no backslash LastIndexOf gives -1, Math.Max turns it
				// into 0 and the path becomes empty, so both File.Exists checks return false.
				windowsSystemDirectoryPath = windowsSystemDirectoryPath.Substring(0, Math.Max(0, windowsSystemDirectoryPath.LastIndexOf("\\")));
				hasChime = System.IO.File.Exists(windowsSystemDirectoryPath + "\\media\\chimes.wav");
				hasStart = System.IO.File.Exists(windowsSystemDirectoryPath + "\\media\\start.wav");
				// OpenSubKey returns null when the key has never been created; calling
				// GetSubKeyNames on null then throws, and the catch below creates the key, so the
				// first start shows only the empty root.
				RegistryKey SQLServerCommanderKey = Registry.CurrentUser.OpenSubKey("SQL Server Commander");
				// Two levels are read. Each direct subkey is a server, and each subkey under it is
				// a named instance, loaded as "server\instance", because writing a key name that
				// contains a backslash creates nested keys.
				foreach (string subKey in SQLServerCommanderKey.GetSubKeyNames())
				{
					SQLServer sqlServer = new SQLServer();
					sqlServer.Name = subKey;
					RegistryKey subKeyRegistry = SQLServerCommanderKey.OpenSubKey(subKey);
					// SSPI is saved as the string "True" or "False"; a missing value defaults to
					// the empty string and therefore reads as false.
					sqlServer.SSPI = subKeyRegistry.GetValue("SSPI", "").ToString() == "True";
					if (!sqlServer.SSPI)
					{
						sqlServer.Login = subKeyRegistry.GetValue("Login", "").ToString();
						// ReadPassword throws when the encrypted bytes were protected for another
						// Windows user, and that exception ends the whole load in the catch below.
						sqlServer.Password = ReadPassword(subKeyRegistry);
					}
					// A key without values only holds the named instances (server\instance) saved below it.
					if (subKeyRegistry.GetValue("SSPI") != null) SQLServersArrayList.Add(sqlServer);
					foreach (string subKey2 in subKeyRegistry.GetSubKeyNames())
					{
						SQLServer sqlServer2 = new SQLServer();
						sqlServer2.Name = subKey + "\\" + subKey2;
						RegistryKey subKeyRegistry2 = subKeyRegistry.OpenSubKey(subKey2);
						sqlServer2.SSPI = subKeyRegistry2.GetValue("SSPI", "").ToString() == "True";
						if (!sqlServer2.SSPI)
						{
							sqlServer2.Login = subKeyRegistry2.GetValue("Login", "").ToString();
							sqlServer2.Password = ReadPassword(subKeyRegistry2);
						}
						SQLServersArrayList.Add(sqlServer2);
					}
				}
				// Tree nodes are only built after every key has been read, so an exception partway
				// through leaves the tree with no server nodes even though earlier servers are
				// already in the list.
				foreach (SQLServer sqlServer in SQLServersArrayList)
				{
					TreeNode node = new TreeNode(sqlServer.Name);
					node.ImageIndex = 1;
					node.SelectedImageIndex = 1;
					// The Tag holds the model object; Fill, DrawGrid, DoRefresh, DeleteObject and
					// ToggleMenuVisibility all branch on its runtime type.
					node.Tag = sqlServer;
					mainTreeView.Nodes[0].Nodes.Add(node);
				}
			}
			catch
			{
				// Any exception in the block above ends here. Creating the key means later writes,
				// which open it with write access and do not check for null, find it in place.
				Registry.CurrentUser.CreateSubKey("SQL Server Commander");
			}
		}

		/// <summary>
		/// Releases designer components such as the image list only on an explicit dispose, then
		/// lets the base form release its controls.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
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
		/// Builds the menus, toolbar, tree, splitter and the right panel's four grids and text box,
		/// all hidden at first. Main and context menu items share handlers, and the main Change
		/// Owner item starts hidden and is wired to the context item's handler.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            ResourceManager resources = new ResourceManager(typeof(MainForm));
			this.mainContextMenu = new System.Windows.Forms.ContextMenu();
			this.addNewSQLServerContextMenuItem = new System.Windows.Forms.MenuItem();
			this.editSQLServerPropertiesContextMenuItem = new System.Windows.Forms.MenuItem();
			this.copyStoredProcedureToClipboardContextMenuItem = new System.Windows.Forms.MenuItem();
			this.refreshContextMenuItem = new System.Windows.Forms.MenuItem();
			this.deleteContextMenuItem = new System.Windows.Forms.MenuItem();
			this.changeObjectOwnerContextMenuItem = new System.Windows.Forms.MenuItem();
			this.createTableContextMenuItem = new System.Windows.Forms.MenuItem();
			this.editTableContextMenuItem = new System.Windows.Forms.MenuItem();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.fileMainMenuItem = new System.Windows.Forms.MenuItem();
			this.addNewSQLServerMainMenuItem = new System.Windows.Forms.MenuItem();
			this.editSQLServerPropertiesMainMenuItem = new System.Windows.Forms.MenuItem();
			this.copyStoredProcedureToClipboardMainMenuItem = new System.Windows.Forms.MenuItem();
			this.refreshMainMenuItem = new System.Windows.Forms.MenuItem();
			this.deleteMainMenuItem = new System.Windows.Forms.MenuItem();
			this.soundMainMenuItem = new System.Windows.Forms.MenuItem();
			this.changeObjectOwnerMainMenuItem = new System.Windows.Forms.MenuItem();
			this.createTableMainMenuItem = new System.Windows.Forms.MenuItem();
			this.editTableMainMenuItem = new System.Windows.Forms.MenuItem();
			this.helpMainMenuItem = new System.Windows.Forms.MenuItem();
			this.aboutMainMenuItem = new System.Windows.Forms.MenuItem();
			this.toolBar1 = new System.Windows.Forms.ToolBar();
			this.addSQLServerButton = new System.Windows.Forms.ToolBarButton();
			this.panel1 = new System.Windows.Forms.Panel();
			this.mainPanel = new System.Windows.Forms.Panel();
			this.mainDataGrid4 = new System.Windows.Forms.DataGrid();
			this.mainDataGrid3 = new System.Windows.Forms.DataGrid();
			this.mainDataGrid2 = new System.Windows.Forms.DataGrid();
			this.mainTextBox = new System.Windows.Forms.TextBox();
			this.mainDataGrid1 = new System.Windows.Forms.DataGrid();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.panel2 = new System.Windows.Forms.Panel();
			this.mainTreeView = new System.Windows.Forms.TreeView();
			this.executeSQLMainMenuItem = new System.Windows.Forms.MenuItem();
			this.panel1.SuspendLayout();
			this.mainPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.mainDataGrid4)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.mainDataGrid3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.mainDataGrid2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.mainDataGrid1)).BeginInit();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainContextMenu
			// 
			this.mainContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.addNewSQLServerContextMenuItem,
																						this.editSQLServerPropertiesContextMenuItem,
																						this.copyStoredProcedureToClipboardContextMenuItem,
																						this.refreshContextMenuItem,
																						this.deleteContextMenuItem,
																						this.changeObjectOwnerContextMenuItem,
																						this.createTableContextMenuItem,
																						this.editTableContextMenuItem});
			this.mainContextMenu.Popup += new System.EventHandler(this.mainContextMenu_Popup);
			// 
			// addNewSQLServerContextMenuItem
			// 
			this.addNewSQLServerContextMenuItem.Index = 0;
			this.addNewSQLServerContextMenuItem.Text = "Add New SQL Server";
			this.addNewSQLServerContextMenuItem.Click += new System.EventHandler(this.addNewSQLServerContextMenuItem_Click);
			// 
			// editSQLServerPropertiesContextMenuItem
			// 
			this.editSQLServerPropertiesContextMenuItem.Index = 1;
			this.editSQLServerPropertiesContextMenuItem.Text = "Edit SQL Server Properties";
			this.editSQLServerPropertiesContextMenuItem.Click += new System.EventHandler(this.editSQLServerPropertiesContextMenuItem_Click);
			// 
			// copyStoredProcedureToClipboardContextMenuItem
			// 
			this.copyStoredProcedureToClipboardContextMenuItem.Index = 2;
			this.copyStoredProcedureToClipboardContextMenuItem.Text = "Copy Text to Clipboard";
			this.copyStoredProcedureToClipboardContextMenuItem.Click += new System.EventHandler(this.copyStoredProcedureToClipboardContextMenuItem_Click);
			// 
			// refreshContextMenuItem
			// 
			this.refreshContextMenuItem.Index = 3;
			this.refreshContextMenuItem.Text = "Refresh";
			this.refreshContextMenuItem.Click += new System.EventHandler(this.refreshContextMenuItem_Click);
			// 
			// deleteContextMenuItem
			// 
			this.deleteContextMenuItem.Index = 4;
			this.deleteContextMenuItem.Text = "Delete";
			this.deleteContextMenuItem.Click += new System.EventHandler(this.deleteContextMenuItem_Click);
			// 
			// changeObjectOwnerContextMenuItem
			// 
			this.changeObjectOwnerContextMenuItem.Index = 5;
			this.changeObjectOwnerContextMenuItem.Text = "Change Owner";
			this.changeObjectOwnerContextMenuItem.Click += new System.EventHandler(this.changeObjectOwnerContextMenuItem_Click);
			// 
			// createTableContextMenuItem
			// 
			this.createTableContextMenuItem.Index = 6;
			this.createTableContextMenuItem.Text = "Create Table";
			this.createTableContextMenuItem.Click += new System.EventHandler(this.createTableContextMenuItem_Click);
			// 
			// editTableContextMenuItem
			// 
			this.editTableContextMenuItem.Index = 7;
			this.editTableContextMenuItem.Text = "Edit Table";
			this.editTableContextMenuItem.Click += new System.EventHandler(this.editTableContextMenuItem_Click);
			// 
			// imageList
			// 
			this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageList.ImageSize = new System.Drawing.Size(12, 12);
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.fileMainMenuItem,
																					 this.helpMainMenuItem});
			// 
			// fileMainMenuItem
			// 
			this.fileMainMenuItem.Index = 0;
			this.fileMainMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							 this.addNewSQLServerMainMenuItem,
																							 this.editSQLServerPropertiesMainMenuItem,
																							 this.copyStoredProcedureToClipboardMainMenuItem,
																							 this.refreshMainMenuItem,
																							 this.deleteMainMenuItem,
																							 this.soundMainMenuItem,
																							 this.changeObjectOwnerMainMenuItem,
																							 this.createTableMainMenuItem,
																							 this.editTableMainMenuItem,
																							 this.executeSQLMainMenuItem});
			this.fileMainMenuItem.Text = "File";
			// 
			// addNewSQLServerMainMenuItem
			// 
			this.addNewSQLServerMainMenuItem.Index = 0;
			this.addNewSQLServerMainMenuItem.Text = "Add New SQL Server";
			this.addNewSQLServerMainMenuItem.Click += new System.EventHandler(this.addNewSQLServerMainMenuItem_Click);
			// 
			// editSQLServerPropertiesMainMenuItem
			// 
			this.editSQLServerPropertiesMainMenuItem.Index = 1;
			this.editSQLServerPropertiesMainMenuItem.Text = "Edit SQL Server Properties";
			this.editSQLServerPropertiesMainMenuItem.Click += new System.EventHandler(this.editSQLServerPropertiesMainMenuItem_Click);
			// 
			// copyStoredProcedureToClipboardMainMenuItem
			// 
			this.copyStoredProcedureToClipboardMainMenuItem.Index = 2;
			this.copyStoredProcedureToClipboardMainMenuItem.Text = "Copy Text to Clipboard";
			this.copyStoredProcedureToClipboardMainMenuItem.Click += new System.EventHandler(this.copyStoredProcedureToClipboardMainMenuItem_Click);
			// 
			// refreshMainMenuItem
			// 
			this.refreshMainMenuItem.Index = 3;
			this.refreshMainMenuItem.Text = "Refresh";
			this.refreshMainMenuItem.Click += new System.EventHandler(this.refreshMainMenuItem_Click);
			// 
			// deleteMainMenuItem
			// 
			this.deleteMainMenuItem.Index = 4;
			this.deleteMainMenuItem.Text = "Delete";
			this.deleteMainMenuItem.Click += new System.EventHandler(this.deleteMainMenuItem_Click);
			// 
			// soundMainMenuItem
			// 
			this.soundMainMenuItem.Index = 5;
			this.soundMainMenuItem.Text = "Turn Off Sound";
			this.soundMainMenuItem.Click += new System.EventHandler(this.soundMainMenuItem_Click);
			// 
			// changeObjectOwnerMainMenuItem
			// 
			this.changeObjectOwnerMainMenuItem.Index = 6;
			this.changeObjectOwnerMainMenuItem.Text = "Change Owner";
			this.changeObjectOwnerMainMenuItem.Visible = false;
			this.changeObjectOwnerMainMenuItem.Click += new System.EventHandler(this.changeObjectOwnerContextMenuItem_Click);
			// 
			// createTableMainMenuItem
			// 
			this.createTableMainMenuItem.Index = 7;
			this.createTableMainMenuItem.Text = "Create Table";
			this.createTableMainMenuItem.Click += new System.EventHandler(this.createTableMainMenuItem_Click);
			// 
			// editTableMainMenuItem
			// 
			this.editTableMainMenuItem.Index = 8;
			this.editTableMainMenuItem.Text = "Edit Table";
			this.editTableMainMenuItem.Click += new System.EventHandler(this.editTableMainMenuItem_Click);
			// 
			// helpMainMenuItem
			// 
			this.helpMainMenuItem.Index = 1;
			this.helpMainMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.aboutMainMenuItem});
			this.helpMainMenuItem.Text = "Help";
			// 
			// aboutMainMenuItem
			// 
			this.aboutMainMenuItem.Index = 0;
			this.aboutMainMenuItem.Text = "About";
			this.aboutMainMenuItem.Click += new System.EventHandler(this.aboutMainMenuItem_Click);
			// 
			// toolBar1
			// 
			this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						this.addSQLServerButton});
			this.toolBar1.ButtonSize = new System.Drawing.Size(16, 16);
			this.toolBar1.DropDownArrows = true;
			this.toolBar1.ImageList = this.imageList;
			this.toolBar1.Location = new System.Drawing.Point(0, 0);
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.ShowToolTips = true;
			this.toolBar1.Size = new System.Drawing.Size(648, 24);
			this.toolBar1.TabIndex = 1;
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
			// 
			// addSQLServerButton
			// 
			this.addSQLServerButton.ImageIndex = 1;
			this.addSQLServerButton.Text = "+";
			this.addSQLServerButton.ToolTipText = "Add SQL Server";
			// 
			// panel1
			// 
			this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.mainPanel,
																				 this.splitter1,
																				 this.panel2});
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 24);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(648, 341);
			this.panel1.TabIndex = 2;
			// 
			// mainPanel
			// 
			this.mainPanel.BackColor = System.Drawing.SystemColors.Window;
			this.mainPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.mainPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.mainDataGrid4,
																					this.mainDataGrid3,
																					this.mainDataGrid2,
																					this.mainTextBox,
																					this.mainDataGrid1});
			this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mainPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mainPanel.Location = new System.Drawing.Point(203, 0);
			this.mainPanel.Name = "mainPanel";
			this.mainPanel.Size = new System.Drawing.Size(445, 341);
			this.mainPanel.TabIndex = 4;
			this.mainPanel.Resize += new System.EventHandler(this.mainPanel_Resize);
			// 
			// mainDataGrid4
			// 
			this.mainDataGrid4.CaptionFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.mainDataGrid4.DataMember = "";
			this.mainDataGrid4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mainDataGrid4.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.mainDataGrid4.Location = new System.Drawing.Point(264, 264);
			this.mainDataGrid4.Name = "mainDataGrid4";
			this.mainDataGrid4.TabIndex = 4;
			this.mainDataGrid4.Visible = false;
			// 
			// mainDataGrid3
			// 
			this.mainDataGrid3.CaptionFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.mainDataGrid3.DataMember = "";
			this.mainDataGrid3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mainDataGrid3.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.mainDataGrid3.Location = new System.Drawing.Point(200, 240);
			this.mainDataGrid3.Name = "mainDataGrid3";
			this.mainDataGrid3.TabIndex = 3;
			this.mainDataGrid3.Visible = false;
			// 
			// mainDataGrid2
			// 
			this.mainDataGrid2.CaptionFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.mainDataGrid2.DataMember = "";
			this.mainDataGrid2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mainDataGrid2.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.mainDataGrid2.Location = new System.Drawing.Point(120, 224);
			this.mainDataGrid2.Name = "mainDataGrid2";
			this.mainDataGrid2.TabIndex = 2;
			this.mainDataGrid2.Visible = false;
			// 
			// mainTextBox
			// 
			this.mainTextBox.AcceptsReturn = true;
			this.mainTextBox.AcceptsTab = true;
			this.mainTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mainTextBox.Location = new System.Drawing.Point(200, 144);
			this.mainTextBox.Multiline = true;
			this.mainTextBox.Name = "mainTextBox";
			this.mainTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.mainTextBox.Size = new System.Drawing.Size(128, 56);
			this.mainTextBox.TabIndex = 5;
			this.mainTextBox.Text = "";
			this.mainTextBox.Visible = false;
			this.mainTextBox.WordWrap = false;
			// 
			// mainDataGrid1
			// 
			this.mainDataGrid1.AlternatingBackColor = System.Drawing.Color.Gainsboro;
			this.mainDataGrid1.BackColor = System.Drawing.Color.PowderBlue;
			this.mainDataGrid1.CaptionFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.mainDataGrid1.DataMember = "";
			this.mainDataGrid1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mainDataGrid1.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.mainDataGrid1.Location = new System.Drawing.Point(56, 200);
			this.mainDataGrid1.Name = "mainDataGrid1";
			this.mainDataGrid1.TabIndex = 1;
			this.mainDataGrid1.Visible = false;
			// 
			// splitter1
			// 
			this.splitter1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.splitter1.Location = new System.Drawing.Point(200, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(3, 341);
			this.splitter1.TabIndex = 3;
			this.splitter1.TabStop = false;
			// 
			// panel2
			// 
			this.panel2.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.mainTreeView});
			this.panel2.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(200, 341);
			this.panel2.TabIndex = 2;
			// 
			// mainTreeView
			// 
			this.mainTreeView.ContextMenu = this.mainContextMenu;
			this.mainTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mainTreeView.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mainTreeView.ImageList = this.imageList;
			this.mainTreeView.ItemHeight = 16;
			this.mainTreeView.Location = new System.Drawing.Point(0, 0);
			this.mainTreeView.Name = "mainTreeView";
			this.mainTreeView.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
																					 new System.Windows.Forms.TreeNode("SQL Servers", 0, 0)});
			this.mainTreeView.ShowRootLines = false;
			this.mainTreeView.Size = new System.Drawing.Size(200, 341);
			this.mainTreeView.TabIndex = 0;
			this.mainTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.mainTreeView_AfterSelect);
			// 
			// executeSQLMainMenuItem
			// 
			this.executeSQLMainMenuItem.Index = 9;
			this.executeSQLMainMenuItem.Text = "Execute SQL";
			this.executeSQLMainMenuItem.Click += new System.EventHandler(this.executeSQLMainMenuItem_Click);
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(648, 365);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.panel1, this.toolBar1});
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Icon = (System.Drawing.Icon)(resources.GetObject("$this.Icon"));
			this.Menu = this.mainMenu;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "SQL Server Commander";
			this.panel1.ResumeLayout(false);
			this.mainPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.mainDataGrid4)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.mainDataGrid3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.mainDataGrid2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.mainDataGrid1)).EndInit();
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Windows Forms, and the clipboard call behind Copy Text, need the UI thread to run in a
		/// single-threaded apartment.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Blocks until the main window closes, pumping messages for every dialog opened from
			// it.
			Application.Run(new MainForm());
		}

		/// <summary>
		/// Code 0 plays chimes.wav and is used by each loader just before it queries a server; code
		/// 1 plays start.wav on every tree selection. Any other code, sound turned off or a file
		/// absent at startup plays nothing.
		/// </summary>
		private void PlayTheSound(int which)
		{
			if (isSoundEnabled)
			{
				switch (which)
				{
					case 0:
						if (hasChime)
						{
							PlaySound(windowsSystemDirectoryPath + "\\media\\chimes.wav", IntPtr.Zero, SoundFlags.SND_ASYNC | SoundFlags.SND_FILENAME);
						}
						break;
					case 1:
						if (hasStart)
						{
							PlaySound(windowsSystemDirectoryPath + "\\media\\start.wav", IntPtr.Zero, SoundFlags.SND_ASYNC | SoundFlags.SND_FILENAME);
						}
						break;
				}
			}
		}

		private string QuoteName(string name)
		{
			// Wraps an identifier in square brackets and doubles any closing bracket in it, e.g.
			// a]b becomes [a]]b]. DeleteObject uses it for the names it writes into DROP
			// statements.
			return "[" + name.Replace("]", "]]") + "]";
		}

		/// <summary>The saved password: encrypted for the current Windows user, or plain text as
		/// saved before passwords were encrypted.</summary>
		private static string ReadPassword(RegistryKey key)
		{
			// A missing value yields the default empty string, which the string branch returns
			// unchanged.
			object password = key.GetValue("Password", "");
			// A byte array was written by AddNewSQLServer or EditSQLServerProperties and is
			// decrypted in the current-user scope with no extra entropy, then decoded as UTF-8.
			// Any other stored type is returned as plain text through ToString.
			return password is byte[] ? Encoding.UTF8.GetString(ProtectedData.Unprotect((byte[])password, null, DataProtectionScope.CurrentUser)) : password.ToString();
		}

		/// <summary>Deletes a saved server's key, or only its values while the named instances of
		/// that server are saved below it.</summary>
		private static void DeleteServerKey(RegistryKey SQLServerCommanderKey, string name)
		{
			// Opened with write access. A name with a backslash reaches the nested instance key; a
			// name that is not present gives null, and the next line then throws.
			RegistryKey key = SQLServerCommanderKey.OpenSubKey(name, true);
			// With no instance keys below it, the server key is removed whole. Otherwise only its
			// values go, and the constructor then skips the server itself, because it has no SSPI
			// value, while still loading its instances.
			if (key.SubKeyCount == 0) SQLServerCommanderKey.DeleteSubKey(name);
			else foreach (string value in key.GetValueNames()) key.DeleteValue(value);
		}

		/// <summary>
		/// Gives the dialog a blank SQLServer that it fills in place. A name still null or empty
		/// after the dialog closes is taken as cancel, and nothing is added to the list, the tree
		/// or the registry.
		/// </summary>
		private void AddNewSQLServer()
		{
			SQLServer sqlServer = new SQLServer();
			AddEditSQLServerForm addEditSQLServerForm = new AddEditSQLServerForm();
			addEditSQLServerForm.SQLServer = sqlServer;
			addEditSQLServerForm.SQLServersArrayList = SQLServersArrayList;
			addEditSQLServerForm.ShowDialog();
			if (sqlServer.Name != null && sqlServer.Name.Length > 0)
			{
				SQLServersArrayList.Add(sqlServer);
				TreeNode node = new TreeNode();
				node.Text = sqlServer.Name;
				node.Tag = sqlServer;
				node.ImageIndex = 1;
				node.SelectedImageIndex = 1;
				mainTreeView.Nodes[0].Nodes.Add(node);
				RegistryKey SQLServerCommanderKey = Registry.CurrentUser.OpenSubKey("SQL Server Commander", true);
				// CreateSubKey opens an existing key, so re-adding a saved name overwrites its
				// values. A name like host\inst creates the nested instance key that the
				// constructor reads back as one server.
				RegistryKey SQLServerNameKey = SQLServerCommanderKey.CreateSubKey(sqlServer.Name);
				SQLServerNameKey.SetValue("SSPI", sqlServer.SSPI ? "True" : "False");
				if (!sqlServer.SSPI)
				{
					SQLServerNameKey.SetValue("Login", sqlServer.Login);
					// The password is encrypted for the current Windows user in the same form that
					// ReadPassword reverses. SSPI servers store neither a login nor a password.
					SQLServerNameKey.SetValue("Password", ProtectedData.Protect(Encoding.UTF8.GetBytes(sqlServer.Password), null, DataProtectionScope.CurrentUser));					
				}												
			}
		}

		/// <summary>
		/// The dialog edits the selected node's SQLServer object in place. Its result is not
		/// checked, so the node text, the cached children and the registry entry are rewritten
		/// whichever way the dialog closed.
		/// </summary>
		private void EditSQLServerProperties()
		{
			if (mainTreeView.SelectedNode != null && mainTreeView.SelectedNode.Tag is SQLServer)
			{
				AddEditSQLServerForm addEditSQLServerForm = new AddEditSQLServerForm();
				addEditSQLServerForm.SQLServer = (SQLServer)mainTreeView.SelectedNode.Tag;
				addEditSQLServerForm.SQLServersArrayList = SQLServersArrayList;
				string oldName = addEditSQLServerForm.SQLServer.Name;
				addEditSQLServerForm.ShowDialog();
				mainTreeView.SelectedNode.Text = addEditSQLServerForm.SQLServer.Name;
				// Clearing the child nodes and UILoaded makes the next Fill reconnect with the
				// edited settings and rebuild the database nodes. FillSQLServer clears the
				// database list itself.
				mainTreeView.SelectedNode.Nodes.Clear();
				addEditSQLServerForm.SQLServer.UILoaded = false;
				RegistryKey SQLServerCommanderKey = Registry.CurrentUser.OpenSubKey("SQL Server Commander", true);
				// On a rename the old entry is deleted first, leaving its instance keys in place
				// if it has any, and then a key under the new name is written.
				if (oldName != addEditSQLServerForm.SQLServer.Name)
				{
					DeleteServerKey(SQLServerCommanderKey, oldName);
				}
				RegistryKey SQLServerNameKey = SQLServerCommanderKey.CreateSubKey(addEditSQLServerForm.SQLServer.Name);
				SQLServerNameKey.SetValue("SSPI", addEditSQLServerForm.SQLServer.SSPI ? "True" : "False");
				if (!addEditSQLServerForm.SQLServer.SSPI)
				{
					SQLServerNameKey.SetValue("Login", addEditSQLServerForm.SQLServer.Login);
					SQLServerNameKey.SetValue("Password", ProtectedData.Protect(Encoding.UTF8.GetBytes(addEditSQLServerForm.SQLServer.Password), null, DataProtectionScope.CurrentUser));					
				}
			}
		}

		/// <summary>
		/// Pixel width for one grid column: the widest of the header text and every cell's text,
		/// measured in the grid's font, plus the width of one space as padding. E.g. a 40-pixel
		/// header, a longest cell of 95 and a 4-pixel space give 99. An empty table gives header
		/// plus space.
		/// </summary>
		private int LongestField(DataGrid dataGrid, DataTable dt, string ColumnName)
		{
			int maxWidth = 0;
			int numRows = dt.Rows.Count;
			string dispString = "";
			int textWidth = 0;
			// MeasureString needs a Graphics bound to the grid; it is disposed before the method
			// returns.
			Graphics g = dataGrid.CreateGraphics();
			maxWidth = Convert.ToInt32(Math.Ceiling(g.MeasureString(ColumnName, dataGrid.Font).Width));
			int charSize = Convert.ToInt32(Math.Ceiling(g.MeasureString(" ", dataGrid.Font).Width));
			for (int j = 0; j < numRows; j++)
			{
				dispString = dt.Rows[j][ColumnName].ToString();
				textWidth = Convert.ToInt32(Math.Ceiling(g.MeasureString(dispString, dataGrid.Font).Width));
				if (textWidth > maxWidth)
				{
					maxWidth = textWidth;				
				}
			}
			g.Dispose();
			return maxWidth + charSize;
		}

		/// <summary>
		/// Writes the selected node's data into the right panel from the lists the loaders built;
		/// it runs no queries. Fill calls it after choosing the layout, so grids it writes but the
		/// layout hides stay out of sight.
		/// </summary>
		private void DrawGrid()
		{
			if (mainTreeView.SelectedNode != null)
			{
			if (mainTreeView.SelectedNode.Tag is SQLServer)
			{
				#region databaseDataGrid
				SQLServer sqlServer = (SQLServer)mainTreeView.SelectedNode.Tag;

				// The DataTable name must equal the MappingName of the table style below, or the
				// style is not applied and looking up GridColumnStyles by name fails.
				DataTable dt = new DataTable("Databases");
				DataColumn dtColumn;
				dtColumn = new DataColumn("Name");
				dt.Columns.Add(dtColumn);
				dtColumn = new DataColumn("Creation Date");
				dt.Columns.Add(dtColumn);							
				foreach (Database d in sqlServer.DatabasesArrayList)
				{
					DataRow dataRow;
					dataRow = dt.NewRow();
					dataRow["Name"] = d.Name;
					dataRow["Creation Date"] = d.CreateDate.ToString();
					dt.Rows.Add(dataRow);
				}
				mainDataGrid1.DataSource = dt;
				
				DataGridTableStyle tsStyle = new DataGridTableStyle();
				tsStyle.MappingName = "Databases";
				
				// The style is added after the grid is bound, and its mapping name matches the
				// bound table. The grid then fills it with one column style per DataColumn, which
				// the width assignments below index by column name.
				mainDataGrid1.TableStyles.Clear();
				mainDataGrid1.TableStyles.Add(tsStyle);			
				mainDataGrid1.TableStyles["Databases"].GridColumnStyles["Name"].Width = LongestField(mainDataGrid1, dt, "Name");
				mainDataGrid1.TableStyles["Databases"].GridColumnStyles["Creation Date"].Width = LongestField(mainDataGrid1, dt, "Creation Date");
				mainDataGrid1.CaptionText = "Databases";
				#endregion
			}
			if (mainTreeView.SelectedNode.Tag is Database)
			{
				#region userTableDataGrid
				// A database uses all four grids, in order user tables, system tables, stored
				// procedures and views, matching the four-grid layout that Fill chooses.
				Database database = (Database)mainTreeView.SelectedNode.Tag;

				DataTable dt = new DataTable("User Tables");
				DataColumn dtColumn;
				dtColumn = new DataColumn("Name");
				dt.Columns.Add(dtColumn);
				dtColumn = new DataColumn("Owner");
				dt.Columns.Add(dtColumn);
				dtColumn = new DataColumn("Creation Date");
				dt.Columns.Add(dtColumn);							
				foreach (Table tbl in database.UserTablesArrayList)
				{
					DataRow dataRow;
					dataRow = dt.NewRow();
					dataRow["Name"] = tbl.Name;
					dataRow["Owner"] = tbl.OwnerName;
					dataRow["Creation Date"] = tbl.CreateDate.ToString();
					dt.Rows.Add(dataRow);
				}
				mainDataGrid1.DataSource = dt;
				
				DataGridTableStyle tsStyle = new DataGridTableStyle();
				tsStyle.MappingName = "User Tables";
				
				mainDataGrid1.TableStyles.Clear();
				mainDataGrid1.TableStyles.Add(tsStyle);			
				mainDataGrid1.TableStyles["User Tables"].GridColumnStyles["Name"].Width = LongestField(mainDataGrid1, dt, "Name");
				mainDataGrid1.TableStyles["User Tables"].GridColumnStyles["Owner"].Width = LongestField(mainDataGrid1, dt, "Owner");
				mainDataGrid1.TableStyles["User Tables"].GridColumnStyles["Creation Date"].Width = LongestField(mainDataGrid1, dt, "Creation Date");
				mainDataGrid1.CaptionText = "User Tables";
				#endregion
				#region systemTableDataGrid
				DataTable dt2 = new DataTable("System Tables");
				DataColumn dtColumn2;
				dtColumn2 = new DataColumn("Name");
				dt2.Columns.Add(dtColumn2);
				dtColumn2 = new DataColumn("Owner");
				dt2.Columns.Add(dtColumn2);
				dtColumn2 = new DataColumn("Creation Date");
				dt2.Columns.Add(dtColumn2);							
				foreach (Table tbl in database.SystemTablesArrayList)
				{
					DataRow dataRow2;
					dataRow2 = dt2.NewRow();
					dataRow2["Name"] = tbl.Name;
					dataRow2["Owner"] = tbl.OwnerName;
					dataRow2["Creation Date"] = tbl.CreateDate.ToString();
					dt2.Rows.Add(dataRow2);
				}
				mainDataGrid2.DataSource = dt2;
				
				DataGridTableStyle tsStyle2 = new DataGridTableStyle();
				tsStyle2.MappingName = "System Tables";
				
				mainDataGrid2.TableStyles.Clear();
				mainDataGrid2.TableStyles.Add(tsStyle2);	
				mainDataGrid2.TableStyles["System Tables"].GridColumnStyles["Name"].Width = LongestField(mainDataGrid2, dt2, "Name");
				mainDataGrid2.TableStyles["System Tables"].GridColumnStyles["Owner"].Width = LongestField(mainDataGrid2, dt2, "Owner");
				mainDataGrid2.TableStyles["System Tables"].GridColumnStyles["Creation Date"].Width = LongestField(mainDataGrid2, dt2, "Creation Date");
				mainDataGrid2.CaptionText = "System Tables";
				#endregion
				#region storedProcedureDataGrid
				DataTable dt3 = new DataTable("Stored Procedures");
				DataColumn dtColumn3;
				dtColumn3 = new DataColumn("Name");
				dt3.Columns.Add(dtColumn3);
				dtColumn3 = new DataColumn("Owner");
				dt3.Columns.Add(dtColumn3);
				dtColumn3 = new DataColumn("Creation Date");
				dt3.Columns.Add(dtColumn3);							
				foreach (StoredProcedure stp in database.StoredProceduresArrayList)
				{
					DataRow dataRow3;
					dataRow3 = dt3.NewRow();
					dataRow3["Name"] = stp.Name;
					dataRow3["Owner"] = stp.OwnerName;
					dataRow3["Creation Date"] = stp.CreateDate.ToString();
					dt3.Rows.Add(dataRow3);
				}
				mainDataGrid3.DataSource = dt3;
				
				DataGridTableStyle tsStyle3 = new DataGridTableStyle();
				tsStyle3.MappingName = "Stored Procedures";
				
				mainDataGrid3.TableStyles.Clear();
				mainDataGrid3.TableStyles.Add(tsStyle3);		
				mainDataGrid3.TableStyles["Stored Procedures"].GridColumnStyles["Name"].Width = LongestField(mainDataGrid3, dt3, "Name");
				mainDataGrid3.TableStyles["Stored Procedures"].GridColumnStyles["Owner"].Width = LongestField(mainDataGrid3, dt3, "Owner");
				mainDataGrid3.TableStyles["Stored Procedures"].GridColumnStyles["Creation Date"].Width = LongestField(mainDataGrid3, dt3, "Creation Date");
				mainDataGrid3.CaptionText = "Stored Procedures";
				#endregion
				#region viewDataGrid
				DataTable dt4 = new DataTable("Views");
				DataColumn dtColumn4;
				dtColumn4 = new DataColumn("Name");
				dt4.Columns.Add(dtColumn4);
				dtColumn4 = new DataColumn("Owner");
				dt4.Columns.Add(dtColumn4);
				dtColumn4 = new DataColumn("Creation Date");
				dt4.Columns.Add(dtColumn4);							
				foreach (View view in database.ViewsArrayList)
				{
					DataRow dataRow4;
					dataRow4 = dt4.NewRow();
					dataRow4["Name"] = view.Name;
					dataRow4["Owner"] = view.OwnerName;
					dataRow4["Creation Date"] = view.CreateDate.ToString();
					dt4.Rows.Add(dataRow4);
				}
				mainDataGrid4.DataSource = dt4;
				
				DataGridTableStyle tsStyle4 = new DataGridTableStyle();
				tsStyle4.MappingName = "Views";
				
				mainDataGrid4.TableStyles.Clear();
				mainDataGrid4.TableStyles.Add(tsStyle4);	
				mainDataGrid4.TableStyles["Views"].GridColumnStyles["Name"].Width = LongestField(mainDataGrid4, dt4, "Name");
				mainDataGrid4.TableStyles["Views"].GridColumnStyles["Owner"].Width = LongestField(mainDataGrid4, dt4, "Owner");
				mainDataGrid4.TableStyles["Views"].GridColumnStyles["Creation Date"].Width = LongestField(mainDataGrid4, dt4, "Creation Date");
				mainDataGrid4.CaptionText = "Views";
				#endregion
			}
			// Text-only objects put their stored source into the text box; Fill chose the text
			// layout for them after their loader filled Code.
			if (mainTreeView.SelectedNode.Tag is StoredProcedure)
			{
				#region storedProcedureTextBox
				StoredProcedure sp = (StoredProcedure)mainTreeView.SelectedNode.Tag;
				mainTextBox.Text = sp.Code;
				#endregion
			}
			if (mainTreeView.SelectedNode.Tag is Table)
			{
				#region columnDataGrid
				// A table uses three grids, in order columns, indexes and triggers, matching the
				// three-grid layout that Fill chooses.
				Table table = (Table)mainTreeView.SelectedNode.Tag;

				DataTable dt = new DataTable("Columns");
				DataColumn dtColumn;
				dtColumn = new DataColumn("Name");
				dt.Columns.Add(dtColumn);
				dtColumn = new DataColumn("Type");
				dt.Columns.Add(dtColumn);								
				foreach (Column c in table.ColumnsArrayList)
				{
					DataRow dataRow;
					dataRow = dt.NewRow();
					dataRow["Name"] = c.Name;
					// The type name with the length in brackets when Length is not empty, e.g.
					// varchar with length 50 shows as varchar[50].
					dataRow["Type"] = c.Type + (c.Length.Length > 0 ? "[" + c.Length + "]" : "");
					dt.Rows.Add(dataRow);
				}
				mainDataGrid1.DataSource = dt;
				
				DataGridTableStyle tsStyle = new DataGridTableStyle();
				tsStyle.MappingName = "Columns";
				
				mainDataGrid1.TableStyles.Clear();
				mainDataGrid1.TableStyles.Add(tsStyle);			
				mainDataGrid1.TableStyles["Columns"].GridColumnStyles["Name"].Width = LongestField(mainDataGrid1, dt, "Name");
				mainDataGrid1.TableStyles["Columns"].GridColumnStyles["Type"].Width = LongestField(mainDataGrid1, dt, "Type");
				mainDataGrid1.CaptionText = "Columns";
				#endregion
				#region indexDataGrid
				DataTable dt2 = new DataTable("Indexes");
				DataColumn dtColumn2;
				dtColumn2 = new DataColumn("Name");
				dt2.Columns.Add(dtColumn2);
				dtColumn2 = new DataColumn("Columns");
				dt2.Columns.Add(dtColumn2);							
				foreach (Index index in table.IndexesArrayList)
				{
					// Column names are joined with ", " and the last separator is cut, e.g. "a, b,
					// " becomes "a, b". An index with no matched columns leaves an empty string,
					// Substring gets a length of -2 and throws, and Fill's catch reports it.
					string cols = "";
					foreach (Column c in index.ColumnsArrayList)
					{
						cols = cols + c.Name + ", ";
					}
					cols = cols.Substring(0, cols.Length - 2);
					DataRow dataRow2;
					dataRow2 = dt2.NewRow();
					dataRow2["Name"] = index.Name;
					dataRow2["Columns"] = cols;
					dt2.Rows.Add(dataRow2);
				}
				mainDataGrid2.DataSource = dt2;
				
				DataGridTableStyle tsStyle2 = new DataGridTableStyle();
				tsStyle2.MappingName = "Indexes";
				
				mainDataGrid2.TableStyles.Clear();
				mainDataGrid2.TableStyles.Add(tsStyle2);		
				mainDataGrid2.TableStyles["Indexes"].GridColumnStyles["Name"].Width = LongestField(mainDataGrid2, dt2, "Name");
				mainDataGrid2.TableStyles["Indexes"].GridColumnStyles["Columns"].Width = LongestField(mainDataGrid2, dt2, "Columns");
				mainDataGrid2.CaptionText = "Indexes";
				#endregion
				#region triggerDataGrid
				DataTable dt3 = new DataTable("Triggers");
				DataColumn dtColumn3;
				dtColumn3 = new DataColumn("Name");
				dt3.Columns.Add(dtColumn3);									
				foreach (Trigger trigger in table.TriggersArrayList)
				{
					DataRow dataRow3;
					dataRow3 = dt3.NewRow();
					dataRow3["Name"] = trigger.Name;
					dt3.Rows.Add(dataRow3);
				}
				mainDataGrid3.DataSource = dt3;
				
				DataGridTableStyle tsStyle3 = new DataGridTableStyle();
				tsStyle3.MappingName = "Triggers";
				
				mainDataGrid3.TableStyles.Clear();
				mainDataGrid3.TableStyles.Add(tsStyle3);		
				mainDataGrid3.TableStyles["Triggers"].GridColumnStyles["Name"].Width = LongestField(mainDataGrid3, dt3, "Name");
				mainDataGrid3.CaptionText = "Triggers";
				#endregion
			}
			if (mainTreeView.SelectedNode.Tag is View)
			{
				#region viewTextBox
				View view = (View)mainTreeView.SelectedNode.Tag;
				mainTextBox.Text = view.Code;
				#endregion
			}
			if (mainTreeView.SelectedNode.Tag is Column)
			{
				#region columnTextBox
				Column c = (Column)mainTreeView.SelectedNode.Tag;
				// A three-line summary followed by identity details: name, type, primary key and
				// reference on the first line, the default on the second, nullability on the
				// third, then identity seed and increment or the row GUID note. The reference
				// appears only when both table and column are non-empty.
				mainTextBox.Text = c.Name + " " + c.Type + (c.Length.Length > 0 ? "[" + c.Length + "]" : "") + (c.IsPrimaryKey ? " Primary Key" : "") + (c.ForeignKeyTable.Length > 0 && c.ForeignKeyColumn.Length > 0 ? " References " + c.ForeignKeyTable + "(" + c.ForeignKeyColumn + ")" : "") + "\r\n" + (c.Default.Length > 0 ? "Default: " + c.Default : "") + "\r\n" + (c.AllowsNulls ? "Allows Nulls" : "Does not allow Nulls") + "\r\n" + (c.IsIdentity ? "Identity(Seed=" + c.IdentitySeed.ToString() + ", Increment=" + c.IdentityIncrement.ToString() + ")" : "") +  (c.IsRowGUID ? "Row GUID Column" : "");
				#endregion
			}
			if (mainTreeView.SelectedNode.Tag is Trigger)
			{
				#region triggerTextBox
				Trigger trigger = (Trigger)mainTreeView.SelectedNode.Tag;
				mainTextBox.Text = trigger.Code;
				#endregion
			}
			if (mainTreeView.SelectedNode.Tag is Constraint)
			{
				#region constraintTextBox
				Constraint constraint = (Constraint)mainTreeView.SelectedNode.Tag;
				mainTextBox.Text = constraint.Code;
				#endregion
			}
			if (mainTreeView.SelectedNode.Tag is Permission)
			{
				#region permissionTextBox
				Permission permission = (Permission)mainTreeView.SelectedNode.Tag;
				string s = "";
				foreach (PermType permType in permission.PermTypesArrayList)
				{
					// HasAccess 1 reads as "Can"; 2 and 0 both read as "Cannot". One line per
					// PermType, in the order the loader added them.
					s = s + (permType.HasAccess == 1 ? "Can " : "Cannot ") + permType.Name + "\r\n";
				}
				mainTextBox.Text = s;
				#endregion
			}					
			if (mainTreeView.SelectedNode.Tag is Rule)
			{
				#region ruleTextBox
				Rule rule = (Rule)mainTreeView.SelectedNode.Tag;
				mainTextBox.Text = rule.Code;
				#endregion
			}
			if (mainTreeView.SelectedNode.Tag is Function)
			{
				#region functionTextBox
				Function f = (Function)mainTreeView.SelectedNode.Tag;
				mainTextBox.Text = f.Code;
				#endregion
			}
			if (mainTreeView.SelectedNode.Tag is User)
			{
				#region userTextBox
				User user = (User)mainTreeView.SelectedNode.Tag;
				// Login, creation date and update date, each on its own line, from the values
				// FillDatabase read from sysusers.
				mainTextBox.Text = "Login: " + user.Login + "\r\nCreation Date: " + user.CreateDate.ToString() + "\r\nUpdate Date: " + user.UpdateDate.ToString();
				#endregion
			}
		}
		}

		/// <summary>
		/// Lays out the right panel. -2 hides everything, 0 fills it with the text box, and 1 to 4
		/// stack that many grids docked to the top at equal heights. -1 repeats the last layout;
		/// any other value is stored but changes nothing.
		/// </summary>
		private void ToggleDataGridTextBoxVisibility(int numGridsToDisplay)
		{
			if (numGridsToDisplay == -1)
			{
				// Only -1 reads the stored code, so a resize cannot overwrite the layout it
				// repeats. Before any other call this is 0, the text box.
				numGridsToDisplay = lastNumGridsToDisplay;
			}
			else
			{
				lastNumGridsToDisplay = numGridsToDisplay;
			}
			switch (numGridsToDisplay)
			{
				case -2:
					mainDataGrid1.Visible = false;
					mainDataGrid2.Visible = false;
					mainDataGrid3.Visible = false;
					mainDataGrid4.Visible = false;
					mainTextBox.Visible = false;
					break;
				case 0:
					mainDataGrid1.Visible = false;
					mainDataGrid2.Visible = false;
					mainDataGrid3.Visible = false;
					mainDataGrid4.Visible = false;
					mainTextBox.Dock = DockStyle.Fill;
					mainTextBox.Visible = true;
					break;
				case 1:
					mainDataGrid1.Dock = DockStyle.Fill;
					mainDataGrid1.Visible = true;
					mainDataGrid2.Visible = false;
					mainDataGrid3.Visible = false;
					mainDataGrid4.Visible = false;
					mainTextBox.Visible = false;
					break;
				case 2:					
					// Heights use integer division of the panel height, e.g. a 341-pixel panel
					// gives two grids of 170 each or four of 85, so a pixel or so can stay empty
					// at the bottom.
					mainDataGrid1.Height = mainPanel.Height / 2;
					mainDataGrid1.Dock = DockStyle.Top;
					mainDataGrid1.Visible = true;
					mainDataGrid2.Height = mainPanel.Height / 2;
					mainDataGrid2.Dock = DockStyle.Top;
					mainDataGrid2.Visible = true;
					mainDataGrid3.Visible = false;
					mainDataGrid4.Visible = false;
					mainTextBox.Visible = false;
					break;
				case 3:
					mainDataGrid1.Height = mainPanel.Height / 3;
					mainDataGrid1.Dock = DockStyle.Top;
					mainDataGrid1.Visible = true;
					mainDataGrid2.Height = mainPanel.Height / 3;
					mainDataGrid2.Dock = DockStyle.Top;
					mainDataGrid2.Visible = true;
					mainDataGrid3.Height = mainPanel.Height / 3;
					mainDataGrid3.Dock = DockStyle.Top;
					mainDataGrid3.Visible = true;
					mainDataGrid4.Visible = false;
					mainTextBox.Visible = false;
					break;
				case 4:
					mainDataGrid1.Height = mainPanel.Height / 4;
					mainDataGrid1.Dock = DockStyle.Top;
					mainDataGrid1.Visible = true;
					mainDataGrid2.Height = mainPanel.Height / 4;
					mainDataGrid2.Dock = DockStyle.Top;
					mainDataGrid2.Visible = true;
					mainDataGrid3.Height = mainPanel.Height / 4;
					mainDataGrid3.Dock = DockStyle.Top;
					mainDataGrid3.Visible = true;
					mainDataGrid4.Height = mainPanel.Height / 4;
					mainDataGrid4.Dock = DockStyle.Top;
					mainDataGrid4.Visible = true;
					mainTextBox.Visible = false;
					break;
			}
		}

		#region Fill
		/// <summary>
		/// Runs on selection, refresh and resize. It loads the selected object through its loader
		/// unless cached, picks the layout for its type, then DrawGrid writes the data and
		/// ToggleMenuVisibility updates the menus. A node with no selection or a null Tag hides the
		/// whole panel.
		/// </summary>
		private void Fill()
		{
			try
			{
				if (mainTreeView.SelectedNode != null && mainTreeView.SelectedNode.Tag != null)
				{
					if (mainTreeView.SelectedNode.Tag is SQLServer)
					{
						FillSQLServer();
						ToggleDataGridTextBoxVisibility(1);
					}
					if (mainTreeView.SelectedNode.Tag is Database)
					{
						FillDatabase();
						ToggleDataGridTextBoxVisibility(4);
					}
					if (mainTreeView.SelectedNode.Tag is Table)
					{
						FillTable();
						ToggleDataGridTextBoxVisibility(3);
					}
					if (mainTreeView.SelectedNode.Tag is StoredProcedure)
					{
						FillStoredProcedure();
						ToggleDataGridTextBoxVisibility(0);
					}
					if (mainTreeView.SelectedNode.Tag is View)
					{
						FillView();
						ToggleDataGridTextBoxVisibility(0);
					}
					if (mainTreeView.SelectedNode.Tag is Column)
					{
						FillColumn();
						ToggleDataGridTextBoxVisibility(0);
					}
					if (mainTreeView.SelectedNode.Tag is Role)
					{
						FillRole();
						ToggleDataGridTextBoxVisibility(0);
					}
					if (mainTreeView.SelectedNode.Tag is Trigger)
					{
						FillTrigger();
						ToggleDataGridTextBoxVisibility(0);
					}
					if (mainTreeView.SelectedNode.Tag is User)
					{
						FillUser();
						ToggleDataGridTextBoxVisibility(0);
					}
					if (mainTreeView.SelectedNode.Tag is Rule)
					{
						FillRule();
						ToggleDataGridTextBoxVisibility(0);
					}
					if (mainTreeView.SelectedNode.Tag is Function)
					{
						FillFunction();
						ToggleDataGridTextBoxVisibility(0);
					}
					// Permission objects are built complete by FillTable and FillUser, so there is
					// no loader here, only the text layout.
					if (mainTreeView.SelectedNode.Tag is Permission)
					{
						ToggleDataGridTextBoxVisibility(0);
					}
				}
				else
				{
					ToggleDataGridTextBoxVisibility(-2);
				}
				// Runs after the layout is chosen and after any loader has filled the model, since
				// it reads only cached lists and Code fields.
				DrawGrid();
				ToggleMenuVisibility();
			}
			catch (Exception exc)
			{
				// Connection and query failures from any loader land here. Menus are still updated
				// and the message is shown, and the object's UILoaded stays false, so selecting it
				// again retries the load.
				ToggleMenuVisibility();
				MessageBox.Show(exc.Message);
			}
		}

		/// <summary>
		/// Lists the server's databases as child nodes and records its major version; once UILoaded
		/// is set it does nothing. It does not clear child nodes itself, relying on DoRefresh and
		/// EditSQLServerProperties to do that before a reload.
		/// </summary>
		private void FillSQLServer()
		{
			SQLServer server = (SQLServer)mainTreeView.SelectedNode.Tag;
			if (!server.UILoaded)
			{
				PlayTheSound(0);
				server.DatabasesArrayList.Clear();
				// SSPI uses Windows authentication; otherwise the saved login and password are
				// used, with master as the starting database.
				SqlConnection conn = new SqlConnection("Data Source=" + server.Name + ";" + (server.SSPI ? "Integrated Security=SSPI;" : "User Id=" + server.Login + ";Password=" + server.Password + ";Initial Catalog=master;"));
				conn.Open();
				string sql = "select name, crdate from sysdatabases order by name";
				SqlCommand command = new SqlCommand(sql, conn);
				SqlDataReader reader = command.ExecuteReader();
				while (reader.Read())
				{
					Database database = new Database();
					database.Name = reader["name"].ToString();
					if (reader["crdate"] != null)
					{
						database.CreateDate = (DateTime)reader["crdate"];
					}
					database.SQLServer = server;
					server.DatabasesArrayList.Add(database);
					TreeNode node = new TreeNode();
					node.Text = database.Name;
					node.Tag = database;
					node.ImageIndex = 2;
					node.SelectedImageIndex = 2;
					mainTreeView.SelectedNode.Nodes.Add(node);
				}
				reader.Close();

				// xp_msver returns rows of name and value. Only the ProductVersion row matters:
				// its first character, "7" or "8", sets IsSQL7 or IsSQL2K, and the loop stops at
				// that row whatever it holds. IsSQL2K later decides whether FillDatabase queries
				// functions.
				SqlCommand command2 = new SqlCommand("xp_msver", conn);
				SqlDataReader reader2 = command2.ExecuteReader();
				while (reader2.Read())
				{
					if (reader2["name"].ToString() == "ProductVersion")
					{
						string productVersion = reader2["Character_Value"].ToString().Substring(0,1);
						if (productVersion == "7")
						{
							server.IsSQL7 = true;
							break;
						}
						else if (productVersion == "8")
						{
							server.IsSQL2K = true;
							break;
						}
						break;
					}
				}
				conn.Close();
				// Set only after every step has run, so an exception on the way leaves the server
				// to be loaded again next time.
				server.UILoaded = true;
			}
		}

		/// <summary>
		/// Rebuilds a database's children from sysobjects, one query per type code: U user tables,
		/// S system tables, P procedures, X extended procedures, V views, R rules, FN and TF
		/// functions, plus users and roles from sysusers. Each reader is closed before the next
		/// command, because one connection here holds only one open reader at a time.
		/// </summary>
		private void FillDatabase()
		{
			Database database = (Database)mainTreeView.SelectedNode.Tag;
			SQLServer server = database.SQLServer;
			if (!database.UILoaded)
			{
				PlayTheSound(0);
				mainTreeView.SelectedNode.Nodes.Clear();
				database.RolesArrayList.Clear();
				database.RulesArrayList.Clear();
				database.ScalarFunctionsArrayList.Clear();
				database.StoredProceduresArrayList.Clear();
				database.SystemTablesArrayList.Clear();
				database.TableFunctionsArrayList.Clear();
				database.UsersArrayList.Clear();
				database.UserTablesArrayList.Clear();
				database.ViewsArrayList.Clear();
				// Unlike the server-level connection, this one always names the database being
				// loaded as the initial catalog, so every sysobjects query below reads that
				// database.
				SqlConnection conn = new SqlConnection("Data Source=" + server.Name + ";" + (server.SSPI ? "Integrated Security=SSPI;" : "User Id=" + server.Login + ";Password=" + server.Password) + ";Initial Catalog=" + database.Name + ";");
				conn.Open();
				SqlCommand getUserTablesCommand = new SqlCommand("select name, user_name(uid) username, crdate from sysobjects where type = 'U' order by name", conn);
				SqlDataReader getUserTablesReader = getUserTablesCommand.ExecuteReader();
				// Group nodes carry no Tag. "User Tables" and "System Tables" are always added,
				// even when empty; ToggleMenuVisibility matches the "User Tables" text to offer
				// Create Table, and CreateTable takes the database from this node's parent.
				TreeNode node = new TreeNode("User Tables");
				node.SelectedImageIndex = 4;
				node.ImageIndex = 4;
				while(getUserTablesReader.Read())
				{
					Table t = new Table();
					t.Name = getUserTablesReader["name"].ToString();
					t.OwnerName = getUserTablesReader["username"].ToString();
					if (getUserTablesReader["crdate"] != null)
					{
						t.CreateDate = (DateTime)getUserTablesReader["crdate"];
					}
					t.Database = database;
					t.SQLServer = server;
					t.IsUserTable = true;
					database.UserTablesArrayList.Add(t);
					TreeNode newNode = new TreeNode();
					// Node text is owner.name, while the model keeps owner and name apart, because
					// DROP statements and owner changes need them separately.
					newNode.Text = t.OwnerName + "." + t.Name;
					newNode.Tag = t;
					newNode.ImageIndex = 3;
					newNode.SelectedImageIndex = 3;
					node.Nodes.Add(newNode);
				}
				getUserTablesReader.Close();
				mainTreeView.SelectedNode.Nodes.Add(node);

				SqlCommand getSystemTablesCommand = new SqlCommand("select name, user_name(uid) username, crdate from sysobjects where type = 'S' order by name", conn);
				SqlDataReader getSystemTablesReader = getSystemTablesCommand.ExecuteReader();
				TreeNode node2 = new TreeNode("System Tables");
				node2.SelectedImageIndex = 6;
				node2.ImageIndex = 6;
				while(getSystemTablesReader.Read())
				{
					Table t = new Table();
					t.Name = getSystemTablesReader["name"].ToString();
					t.OwnerName = getSystemTablesReader["username"].ToString();
					if (getSystemTablesReader["crdate"] != null)
					{
						t.CreateDate = (DateTime)getSystemTablesReader["crdate"];
					}
					t.Database = database;
					t.SQLServer = server;
					t.IsUserTable = false;
					database.SystemTablesArrayList.Add(t);
					TreeNode newNode = new TreeNode();
					newNode.Text = t.OwnerName + "." + t.Name;
					newNode.Tag = t;
					newNode.ImageIndex = 5;
					newNode.SelectedImageIndex = 5;
					node2.Nodes.Add(newNode);
				}
				getSystemTablesReader.Close();
				mainTreeView.SelectedNode.Nodes.Add(node2);

				SqlCommand getStoredProceduresCommand = new SqlCommand("select so.name, user_name(so.uid) username, crdate from sysobjects so where so.type = 'P' order by name", conn);
				SqlDataReader getStoredProceduresReader = getStoredProceduresCommand.ExecuteReader();
				TreeNode node3 = new TreeNode("Stored Procedures");
				node3.SelectedImageIndex = 10;
				node3.ImageIndex = 10;
				while(getStoredProceduresReader.Read())
				{
					StoredProcedure sp = new StoredProcedure();
					sp.Name = getStoredProceduresReader["name"].ToString();
					sp.OwnerName = getStoredProceduresReader["username"].ToString();
					if (getStoredProceduresReader["crdate"] != null)
					{
						sp.CreateDate = (DateTime)getStoredProceduresReader["crdate"];
					}
					sp.Database = database;
					sp.SQLServer = server;
					database.StoredProceduresArrayList.Add(sp);
					TreeNode newNode = new TreeNode();
					newNode.Text = sp.OwnerName + "." + sp.Name;
					newNode.Tag = sp;
					newNode.ImageIndex = 9;
					newNode.SelectedImageIndex = 9;
					node3.Nodes.Add(newNode);
				}
				getStoredProceduresReader.Close();
				// This group and the ones after it are added only when at least one row was read,
				// so an empty category shows no node.
				if (database.StoredProceduresArrayList.Count > 0)
				{
					mainTreeView.SelectedNode.Nodes.Add(node3);
				}

				SqlCommand getExtendedStoredProceduresCommand = new SqlCommand("select so.name, user_name(so.uid) username, crdate from sysobjects so where so.type = 'X' order by so.name", conn);
				SqlDataReader getExtendedStoredProceduresReader = getExtendedStoredProceduresCommand.ExecuteReader();
				TreeNode node4 = new TreeNode("Extended Stored Procedures");
				node4.SelectedImageIndex = 27;
				node4.ImageIndex = 27;
				while(getExtendedStoredProceduresReader.Read())
				{
					ExtendedStoredProcedure xsp = new ExtendedStoredProcedure();
					xsp.Name = getExtendedStoredProceduresReader["name"].ToString();
					xsp.OwnerName = getExtendedStoredProceduresReader["username"].ToString();
					if (getExtendedStoredProceduresReader["crdate"] != null)
					{
						xsp.CreateDate = (DateTime)getExtendedStoredProceduresReader["crdate"];
					}
					xsp.Database = database;
					xsp.SQLServer = server;
					database.ExtendedStoredProceduresArrayList.Add(xsp);
					TreeNode newNode = new TreeNode();
					newNode.Text = xsp.OwnerName + "." + xsp.Name;
					newNode.Tag = xsp;
					newNode.ImageIndex = 26;
					newNode.SelectedImageIndex = 26;
					node4.Nodes.Add(newNode);
				}
				getExtendedStoredProceduresReader.Close();
				if (database.ExtendedStoredProceduresArrayList.Count > 0)
				{
					mainTreeView.SelectedNode.Nodes.Add(node4);
				}

				SqlCommand getViewsCommand = new SqlCommand("select name, user_name(uid) username, crdate from sysobjects where type = 'V' order by name", conn);
				SqlDataReader getViewsReader = getViewsCommand.ExecuteReader();
				TreeNode node5 = new TreeNode("Views");
				node5.SelectedImageIndex = 11;
				node5.ImageIndex = 11;
				while(getViewsReader.Read())
				{
					View v = new View();
					v.Name = getViewsReader["name"].ToString();
					v.OwnerName = getViewsReader["username"].ToString();
					if (getViewsReader["crdate"] != null)
					{
						v.CreateDate = (DateTime)getViewsReader["crdate"];
					}
					v.Database = database;
					v.SQLServer = server;
					database.ViewsArrayList.Add(v);
					TreeNode newNode = new TreeNode();
					newNode.Text = v.OwnerName + "." + v.Name;
					newNode.Tag = v;
					newNode.ImageIndex = 12;
					newNode.SelectedImageIndex = 12;
					node5.Nodes.Add(newNode);
				}
				getViewsReader.Close();
				if (database.ViewsArrayList.Count > 0)
				{
					mainTreeView.SelectedNode.Nodes.Add(node5);
				}

				TreeNode node6 = new TreeNode("Users");
				node6.ImageIndex = 18;
				node6.SelectedImageIndex = 18;
				TreeNode node7 = new TreeNode("Roles");
				node7.ImageIndex = 20;
				node7.SelectedImageIndex = 20;
				// The left join keeps database users that have no server login; such rows give an
				// empty Login. Rows flagged as logins become User nodes, SQL roles become Role
				// nodes, and rows that are neither are skipped.
				SqlCommand getRolesAndUsersCommand = new SqlCommand("select su.name userName, sl.name loginName, islogin, issqlrole, isapprole, su.gid, su.uid, su.createdate, su.updatedate from sysusers su left join master.dbo.syslogins sl on su.sid = sl.sid", conn);
				SqlDataReader getRolesAndUsersReader = getRolesAndUsersCommand.ExecuteReader();
				while (getRolesAndUsersReader.Read())
				{
					if (getRolesAndUsersReader["islogin"].ToString() == "1")
					{
						User user = new User();
						user.Name = getRolesAndUsersReader["userName"].ToString();
						user.Login = getRolesAndUsersReader["loginName"].ToString();
						user.UID = getRolesAndUsersReader["uid"].ToString();
						user.GID = getRolesAndUsersReader["gid"].ToString();
						if (getRolesAndUsersReader["createdate"] != null)
						{
							user.CreateDate = (DateTime)getRolesAndUsersReader["createdate"];
						}
						if (getRolesAndUsersReader["updatedate"] != null)
						{
							user.UpdateDate = (DateTime)getRolesAndUsersReader["updatedate"];
						}
						user.Database = database;
						user.SQLServer = server;
						database.UsersArrayList.Add(user);
						TreeNode newNode = new TreeNode(user.Name);
						newNode.ImageIndex = 17;
						newNode.SelectedImageIndex = 17;
						newNode.Tag = user;
						node6.Nodes.Add(newNode);
					}
					else if (getRolesAndUsersReader["issqlrole"].ToString() == "1")
					{
						Role role = new Role();
						role.Name = getRolesAndUsersReader["userName"].ToString();
						role.GID = getRolesAndUsersReader["gid"].ToString();
						if (getRolesAndUsersReader["createdate"] != null)
						{
							role.CreateDate = (DateTime)getRolesAndUsersReader["createdate"];
						}
						if (getRolesAndUsersReader["updatedate"] != null)
						{
							role.UpdateDate = (DateTime)getRolesAndUsersReader["updatedate"];
						}
						role.Database = database;
						role.SQLServer = server;
						database.RolesArrayList.Add(role);
						TreeNode newNode = new TreeNode(role.Name);
						newNode.ImageIndex = 19;
						newNode.SelectedImageIndex = 19;
						newNode.Tag = role;
						node7.Nodes.Add(newNode);
					}
				}
				getRolesAndUsersReader.Close();
				// Users are added to the tree before roles, and each group only when it has
				// entries; FillRole and the permission loaders later look up names in these lists.
				if (database.UsersArrayList.Count > 0)
				{
					mainTreeView.SelectedNode.Nodes.Add(node6);
				}
				if (database.RolesArrayList.Count > 0)
				{
					mainTreeView.SelectedNode.Nodes.Add(node7);
				}

				TreeNode node8 = new TreeNode("Rules");
				node8.ImageIndex = 8;
				node8.SelectedImageIndex = 8;
				SqlCommand getRulesCommand = new SqlCommand("select name, user_name(uid) username, crdate from sysobjects where type='R'", conn);
				SqlDataReader getRulesReader = getRulesCommand.ExecuteReader();
				while (getRulesReader.Read())
				{
					Rule rule = new Rule();
					rule.Name = getRulesReader["name"].ToString();
					rule.OwnerName = getRulesReader["username"].ToString();
					if (getRulesReader["crdate"] != null)
					{
						rule.CreateDate = (DateTime)getRulesReader["crdate"];
					}
					rule.Database = database;
					rule.SQLServer = server;
					database.RulesArrayList.Add(rule);
					TreeNode newNode = new TreeNode(rule.OwnerName + "." + rule.Name);
					newNode.ImageIndex = 8;
					newNode.SelectedImageIndex = 8;
					newNode.Tag = rule;
					node8.Nodes.Add(newNode);
				}
				getRulesReader.Close();
				if (database.RulesArrayList.Count > 0)
				{
					mainTreeView.SelectedNode.Nodes.Add(node8);
				}
				
				// IsSQL2K comes from FillSQLServer's xp_msver check on the parent server. When it
				// is false, neither function group is queried or shown.
				if (database.SQLServer.IsSQL2K)
				{
					TreeNode node9 = new TreeNode("Scalar Functions");
					node9.ImageIndex = 29;
					node9.SelectedImageIndex = 29;
					SqlCommand getScalarFunctionsCommand = new SqlCommand("select so.name, user_name(so.uid) username, crdate from sysobjects so where type = 'FN'", conn);
					SqlDataReader getScalarFunctionsReader = getScalarFunctionsCommand.ExecuteReader();
					while (getScalarFunctionsReader.Read())
					{
						Function function = new Function();
						function.Name = getScalarFunctionsReader["name"].ToString();
						function.OwnerName = getScalarFunctionsReader["username"].ToString();
						if (getScalarFunctionsReader["crdate"] != null)
						{
							function.CreateDate = (DateTime)getScalarFunctionsReader["crdate"];
						}
						function.IsScalar = true;
						function.IsTable = false;
						function.Database = database;
						function.SQLServer = server;
						database.ScalarFunctionsArrayList.Add(function);
						TreeNode newNode = new TreeNode(function.OwnerName + "." + function.Name);
						newNode.ImageIndex = 28;
						newNode.SelectedImageIndex = 28;
						newNode.Tag = function;
						node9.Nodes.Add(newNode);
					}
					getScalarFunctionsReader.Close();
					if (database.ScalarFunctionsArrayList.Count > 0)
					{
						mainTreeView.SelectedNode.Nodes.Add(node9);
					}

					TreeNode node10 = new TreeNode("Table Functions");
					node10.ImageIndex = 31;
					node10.SelectedImageIndex = 31;
					SqlCommand getTableFunctionsCommand = new SqlCommand("select so.name, user_name(so.uid) username, crdate from sysobjects so where type = 'TF'", conn);
					SqlDataReader getTableFunctionsReader = getTableFunctionsCommand.ExecuteReader();
					while (getTableFunctionsReader.Read())
					{
						Function function = new Function();
						function.Name = getTableFunctionsReader["name"].ToString();
						function.OwnerName = getTableFunctionsReader["username"].ToString();
						if (getTableFunctionsReader["crdate"] != null)
						{
							function.CreateDate = (DateTime)getTableFunctionsReader["crdate"];
						}
						function.IsTable = true;
						function.IsScalar = false;
						function.Database = database;
						function.SQLServer = server;
						database.TableFunctionsArrayList.Add(function);
						TreeNode newNode = new TreeNode(function.OwnerName + "." + function.Name);
						newNode.ImageIndex = 30;
						newNode.SelectedImageIndex = 30;
						newNode.Tag = function;
						node10.Nodes.Add(newNode);
					}
					getTableFunctionsReader.Close();
					if (database.TableFunctionsArrayList.Count > 0)
					{
						mainTreeView.SelectedNode.Nodes.Add(node10);
					}					
				}
				// Set before the connection closes; an exception in any query above skips it, so
				// the next selection reloads the whole database.
				database.UILoaded = true;
				conn.Close();
			}
		}

		/// <summary>
		/// Loads columns, primary-key flags, indexes, triggers, permissions and table-level
		/// constraints. Primary keys must be marked before the column and index nodes are built,
		/// since both pick their images from IsPrimaryKey.
		/// </summary>
		private void FillTable()
		{
			Table table = (Table)mainTreeView.SelectedNode.Tag;
			SQLServer server = table.SQLServer;
			Database database = table.Database;
			if (!table.UILoaded)
			{
				PlayTheSound(0);
				table.ColumnsArrayList.Clear();
				table.ConstraintsArrayList.Clear();
				table.IndexesArrayList.Clear();
				table.TriggersArrayList.Clear();
				table.Permissions.Clear();
				SqlConnection conn = new SqlConnection("Data Source=" + server.Name + ";" + (server.SSPI ? "Integrated Security=SSPI;" : "User Id=" + server.Login + ";Password=" + server.Password) + ";Initial Catalog=" + database.Name + ";");
				conn.Open();
				// The object id is looked up by name only, and each type name is the first
				// systypes row with the same xtype; id and colid are kept for FillColumn's
				// foreign-key query.
				SqlCommand getColumnsCommand = new SqlCommand("select sc.name, (select top 1 st.name from systypes st where sc.xtype = st.xtype) datatype, sc.length, sc.id, sc.colid from syscolumns sc where sc.id = (select id from sysobjects so where so.name=@name) order by sc.name", conn);
				getColumnsCommand.Parameters.AddWithValue("@name", table.Name);
				SqlDataReader getColumnsReader = getColumnsCommand.ExecuteReader();
				while (getColumnsReader.Read())
				{
					Column c = new Column();
					c.Name = getColumnsReader["name"].ToString();
					c.Type = getColumnsReader["datatype"].ToString();
					c.Length = getColumnsReader["length"].ToString();
					c.TableID = (int)getColumnsReader["id"];
					c.ColumnID = Convert.ToInt32(getColumnsReader["colid"]);
					c.Table = table;
					c.Database = database;
					c.SQLServer = server;
					table.ColumnsArrayList.Add(c);
				}
				getColumnsReader.Close();

				SqlCommand getTableKeysCommand = new SqlCommand("exec sp_MSTableKeys @name", conn);
				// sp_MSTableKeys takes owner.name. Rows with cType 1 are read as the primary key,
				// and cColCount says how many of cKeyCol1, cKeyCol2, and so on hold column names;
				// e.g. a count of 2 reads cKeyCol1 and cKeyCol2 and flags both columns.
				getTableKeysCommand.Parameters.AddWithValue("@name", table.OwnerName + "." + table.Name);
				SqlDataReader getTableKeysReader = getTableKeysCommand.ExecuteReader();
				while (getTableKeysReader.Read())
				{
					if ((byte)getTableKeysReader["cType"] == 1)
					{
						for (int j = 1; j <= (int)getTableKeysReader["cColCount"]; j++)
						{
							string primaryKeyColumnName = getTableKeysReader["cKeyCol" + j.ToString()].ToString();
							foreach (Column c in table.ColumnsArrayList)
							{
								if (c.Name == primaryKeyColumnName)
								{
									c.IsPrimaryKey = true;
								}
							}
						}
					}
				}
				getTableKeysReader.Close();

				// ArrayList.Sort uses Column's own IComparable comparison; the query had already
				// returned the rows ordered by name.
				table.ColumnsArrayList.Sort();
				TreeNode columnRootNode = new TreeNode();
				columnRootNode.Text = "Columns";
				columnRootNode.SelectedImageIndex = 14;
				columnRootNode.ImageIndex = 14;
				foreach (Column c in table.ColumnsArrayList)
				{
					TreeNode columnChildNode = new TreeNode();
					columnChildNode.Text = c.Name;
					columnChildNode.Tag = c;
					if (c.IsPrimaryKey)
					{
						columnChildNode.ImageIndex = 7;
						columnChildNode.SelectedImageIndex = 7;
					}
					else
					{
						columnChildNode.ImageIndex = 13;
						columnChildNode.SelectedImageIndex = 13;
					}
					columnRootNode.Nodes.Add(columnChildNode);
				}
				// The Columns group is always added; the later groups are added only when they
				// have entries.
				mainTreeView.SelectedNode.Nodes.Add(columnRootNode);

				SqlCommand indexCommand = new SqlCommand("exec sp_MSHelpIndex @name", conn);
				indexCommand.Parameters.AddWithValue("@name", table.Name);
				SqlDataReader indexReader = indexCommand.ExecuteReader();
				TreeNode indexRootNode = new TreeNode();
				indexRootNode.Text = "Indexes";
				indexRootNode.ImageIndex = 16;
				indexRootNode.SelectedImageIndex = 16;
				while (indexReader.Read())
				{
					Index index = new Index();
					index.Name = indexReader["name"].ToString();
					index.Table = table;
					index.Database = database;
					index.SQLServer = server;
					TreeNode indexChildNode = new TreeNode(index.Name);
					indexChildNode.ImageIndex = 15;
					indexChildNode.SelectedImageIndex = 15;
					indexChildNode.Tag = index;
					indexRootNode.Nodes.Add(indexChildNode);
					// sp_MSHelpIndex rows expose IndCol1 through IndCol16. Each name is matched to
					// a loaded Column and only the first match is used; an empty slot reads as an
					// empty string, matches no column and adds nothing.
					for (int j = 1; j <= 16; j++)
					{
						if (indexReader["IndCol" + j.ToString()] != null)
						{
							string columnName = indexReader["IndCol" + j.ToString()].ToString();
							foreach (Column c in table.ColumnsArrayList)
							{
								if (c.Name == columnName)
								{
									index.ColumnsArrayList.Add(c);
									TreeNode indexChildColumnNode = new TreeNode();
									indexChildColumnNode.Text = c.Name;
									indexChildColumnNode.SelectedImageIndex = 8;
									indexChildColumnNode.ImageIndex = 8;
									indexChildColumnNode.Tag = c;
									if (c.IsPrimaryKey)
									{
										indexChildColumnNode.ImageIndex = 7;
										indexChildColumnNode.SelectedImageIndex = 7;
									}
									else
									{
										indexChildColumnNode.ImageIndex = 13;
										indexChildColumnNode.SelectedImageIndex = 13;
									}
									indexChildNode.Nodes.Add(indexChildColumnNode);
									break;
								}
							}
						}
					}
					table.IndexesArrayList.Add(index);
				}
				indexReader.Close();
				if (table.IndexesArrayList.Count > 0)
				{
					mainTreeView.SelectedNode.Nodes.Add(indexRootNode);
				}

				TreeNode triggerRootNode = new TreeNode("Triggers");
				triggerRootNode.ImageIndex = 22;
				triggerRootNode.SelectedImageIndex = 22;
				// Triggers are the TR objects whose parent_obj is this table's id, resolved from
				// the name alone.
				SqlCommand getTriggersCommand = new SqlCommand("select name from sysobjects where type='TR' and parent_obj=object_id(@name)", conn);
				getTriggersCommand.Parameters.AddWithValue("@name", table.Name);
				SqlDataReader getTriggersReader = getTriggersCommand.ExecuteReader();
				while (getTriggersReader.Read())
				{
					Trigger trigger = new Trigger();
					trigger.Name = getTriggersReader["name"].ToString();
					trigger.Table = table;
					trigger.Database = database;
					trigger.SQLServer = server;
					table.TriggersArrayList.Add(trigger);
					TreeNode triggerChildNode = new TreeNode(trigger.Name);
					triggerChildNode.ImageIndex = 21;
					triggerChildNode.SelectedImageIndex = 21;
					triggerChildNode.Tag = trigger;
					triggerRootNode.Nodes.Add(triggerChildNode);					
				}
				getTriggersReader.Close();
				if (table.TriggersArrayList.Count > 0)
				{
					mainTreeView.SelectedNode.Nodes.Add(triggerRootNode);
				}
				
				TreeNode permissionRootNode = new TreeNode("Permissions");
				permissionRootNode.SelectedImageIndex = 23;
				permissionRootNode.ImageIndex = 23;
				// Rows are ordered by grantee, which the loop depends on: a new Permission and
				// user node begin whenever the name changes. Action codes become entries as 26
				// References, 193 Select, 195 Insert, 196 Delete, 197 Update and 224 Execute.
				SqlCommand getPermissionsCommand = new SqlCommand("select user_name(p.uid) username, action, protecttype from sysprotects p where p.id = object_id(@name) and p.action in (193, 195, 196, 197, 224, 26) order by username", conn);
				getPermissionsCommand.Parameters.AddWithValue("@name", table.Name);
				SqlDataReader getPermissionsReader = getPermissionsCommand.ExecuteReader();
				string currentUser = "";
				TreeNode permissionUserChildNode = null;
				Permission permission = null;
				while (getPermissionsReader.Read())
				{
					// E.g. rows (u1, 193, 205), (u1, 195, 206), (u2, 193, 205) give two user
					// nodes: u1 with Select at HasAccess 1 and Insert at 2, and u2 with Select at
					// 1.
					if (currentUser != getPermissionsReader["username"].ToString())
					{
						permission = new Permission();

						currentUser = getPermissionsReader["username"].ToString();
						permissionUserChildNode = new TreeNode(currentUser);
						permissionUserChildNode.ImageIndex = 17;
						permissionUserChildNode.SelectedImageIndex = 17;
						permissionUserChildNode.Tag = permission;
						permissionRootNode.Nodes.Add(permissionUserChildNode);
						foreach (User u in database.UsersArrayList)
						{
							if (u.Name == currentUser)
							{
								// Links the grantee to the User that FillDatabase loaded under the
								// same name; with no match, User stays unset.
								permission.User = u;
								break;
							}
						}
						permission.Table = table;
						permission.Database = database;
						permission.SQLServer = server;
						table.Permissions.Add(permission);
					}
					
					if (getPermissionsReader["action"].ToString() == "26")
					{
						PermType references = new PermType();
						references.Name = "References";
						references.Type = 1;
						references.Table = table;
						references.Database = database;
						references.SQLServer = server;
						// protecttype 204 or 205 gives HasAccess 1, 206 gives 2, and anything else
						// 0; the node image follows as 32, 33 or 8. The same mapping repeats for
						// every action below and in FillUser.
						references.HasAccess = getPermissionsReader["protecttype"].ToString() == "205" || getPermissionsReader["protecttype"].ToString() == "204" ? 1 : getPermissionsReader["protecttype"].ToString() == "206" ? 2 : 0;
						permission.PermTypesArrayList.Add(references);
						TreeNode referencesChildNode = new TreeNode(references.Name);
						if (references.HasAccess == 1)
						{
							referencesChildNode.ImageIndex = 32;
							referencesChildNode.SelectedImageIndex = 32;
						}
						else if (references.HasAccess == 2)
						{
							referencesChildNode.ImageIndex = 33;
							referencesChildNode.SelectedImageIndex = 33;
						}
						else
						{
							referencesChildNode.ImageIndex = 8;
							referencesChildNode.SelectedImageIndex = 8;
						}
						referencesChildNode.Tag = references;
						permissionUserChildNode.Nodes.Add(referencesChildNode);
					}
					if (getPermissionsReader["action"].ToString() == "193")
					{
						PermType select = new PermType();
						select.Name = "Select";
						select.Type = 2;
						select.Table = table;
						select.Database = database;
						select.SQLServer = server;
						select.HasAccess = getPermissionsReader["protecttype"].ToString() == "205" || getPermissionsReader["protecttype"].ToString() == "204" ? 1 : getPermissionsReader["protecttype"].ToString() == "206" ? 2 : 0;
						permission.PermTypesArrayList.Add(select);
						TreeNode selectChildNode = new TreeNode(select.Name);
						if (select.HasAccess == 1)
						{
							selectChildNode.ImageIndex = 32;
							selectChildNode.SelectedImageIndex = 32;
						}
						else if (select.HasAccess == 2)
						{
							selectChildNode.ImageIndex = 33;
							selectChildNode.SelectedImageIndex = 33;
						}
						else
						{
							selectChildNode.ImageIndex = 8;
							selectChildNode.SelectedImageIndex = 8;
						}
						selectChildNode.Tag = select;
						permissionUserChildNode.Nodes.Add(selectChildNode);
					}
					if (getPermissionsReader["action"].ToString() == "195")
					{
						PermType insert = new PermType();
						insert.Name = "Insert";
						insert.Type = 3;
						insert.Table = table;
						insert.Database = database;
						insert.SQLServer = server;
						insert.HasAccess = getPermissionsReader["protecttype"].ToString() == "205" || getPermissionsReader["protecttype"].ToString() == "204" ? 1 : getPermissionsReader["protecttype"].ToString() == "206" ? 2 : 0;
						permission.PermTypesArrayList.Add(insert);
						TreeNode insertChildNode = new TreeNode(insert.Name);
						if (insert.HasAccess == 1)
						{
							insertChildNode.ImageIndex = 32;
							insertChildNode.SelectedImageIndex = 32;
						}
						else if (insert.HasAccess == 2)
						{
							insertChildNode.ImageIndex = 33;
							insertChildNode.SelectedImageIndex = 33;
						}
						else
						{
							insertChildNode.ImageIndex = 8;
							insertChildNode.SelectedImageIndex = 8;
						}
						insertChildNode.Tag = insert;
						permissionUserChildNode.Nodes.Add(insertChildNode);
					}
					if (getPermissionsReader["action"].ToString() == "196")
					{
						PermType delete = new PermType();
						delete.Name = "Delete";
						delete.Type = 5;
						delete.Table = table;
						delete.Database = database;
						delete.SQLServer = server;
						delete.HasAccess = getPermissionsReader["protecttype"].ToString() == "205" || getPermissionsReader["protecttype"].ToString() == "204" ? 1 : getPermissionsReader["protecttype"].ToString() == "206" ? 2 : 0;
						permission.PermTypesArrayList.Add(delete);
						TreeNode deleteChildNode = new TreeNode(delete.Name);
						if (delete.HasAccess == 1)
						{
							deleteChildNode.ImageIndex = 32;
							deleteChildNode.SelectedImageIndex = 32;
						}
						else if (delete.HasAccess == 2)
						{
							deleteChildNode.ImageIndex = 33;
							deleteChildNode.SelectedImageIndex = 33;
						}
						else
						{
							deleteChildNode.ImageIndex = 8;
							deleteChildNode.SelectedImageIndex = 8;
						}
						deleteChildNode.Tag = delete;
						permissionUserChildNode.Nodes.Add(deleteChildNode);
					}
					if (getPermissionsReader["action"].ToString() == "197")
					{
						PermType update = new PermType();
						update.Name = "Update";
						update.Type = 4;
						update.Table = table;
						update.Database = database;
						update.SQLServer = server;
						update.HasAccess = getPermissionsReader["protecttype"].ToString() == "205" || getPermissionsReader["protecttype"].ToString() == "204" ? 1 : getPermissionsReader["protecttype"].ToString() == "206" ? 2 : 0;
						permission.PermTypesArrayList.Add(update);
						TreeNode updateChildNode = new TreeNode(update.Name);
						if (update.HasAccess == 1)
						{
							updateChildNode.ImageIndex = 32;
							updateChildNode.SelectedImageIndex = 32;
						}
						else if (update.HasAccess == 2)
						{
							updateChildNode.ImageIndex = 33;
							updateChildNode.SelectedImageIndex = 33;
						}
						else
						{
							updateChildNode.ImageIndex = 8;
							updateChildNode.SelectedImageIndex = 8;
						}
						updateChildNode.Tag = update;
						permissionUserChildNode.Nodes.Add(updateChildNode);
					}
					if (getPermissionsReader["action"].ToString() == "224")
					{
						PermType execute = new PermType();
						execute.Name = "Execute";
						execute.Type = 6;
						execute.Table = table;
						execute.Database = database;
						execute.SQLServer = server;
						execute.HasAccess = getPermissionsReader["protecttype"].ToString() == "205" || getPermissionsReader["protecttype"].ToString() == "204" ? 1 : getPermissionsReader["protecttype"].ToString() == "206" ? 2 : 0;
						permission.PermTypesArrayList.Add(execute);
						TreeNode executeChildNode = new TreeNode(execute.Name);
						if (execute.HasAccess == 1)
						{
							executeChildNode.ImageIndex = 32;
							executeChildNode.SelectedImageIndex = 32;
						}
						else if (execute.HasAccess == 2)
						{
							executeChildNode.ImageIndex = 33;
							executeChildNode.SelectedImageIndex = 33;
						}
						else
						{
							executeChildNode.ImageIndex = 8;
							executeChildNode.SelectedImageIndex = 8;
						}
						executeChildNode.Tag = execute;
						permissionUserChildNode.Nodes.Add(executeChildNode);
					}
				}
				getPermissionsReader.Close();
				if (table.Permissions.Count > 0)
				{
					mainTreeView.SelectedNode.Nodes.Add(permissionRootNode);
				}

				TreeNode constraintRootNode = new TreeNode("Constraints");
				constraintRootNode.ImageIndex = 25;
				constraintRootNode.SelectedImageIndex = 25;
				// Keeps constraints whose status does not have both bits of 5 set and whose colid
				// is 0, i.e. not tied to one column; the per-column ones are loaded by FillColumn.
				// The source text comes from syscomments.
				SqlCommand getConstraintsCommand = new SqlCommand("select object_name(sc.constid) constraint_name, text from sysconstraints sc inner join syscomments so on sc.constid = so.id where sc.id = object_id(@name) and sc.status & 5 <> 5 and sc.colid = 0 order by constraint_name", conn);
				getConstraintsCommand.Parameters.AddWithValue("@name", table.Name);
				SqlDataReader getConstraintsReader = getConstraintsCommand.ExecuteReader();
				while (getConstraintsReader.Read())
				{
					Constraint constraint = new Constraint();
					constraint.Name = getConstraintsReader["constraint_name"].ToString();
					constraint.Code = getConstraintsReader["text"].ToString();
					constraint.Table = table;
					constraint.Database = table.Database;
					constraint.SQLServer = table.SQLServer;
					table.ConstraintsArrayList.Add(constraint);
					TreeNode constraintChildNode = new TreeNode(constraint.Name);
					constraintChildNode.ImageIndex = 24;
					constraintChildNode.SelectedImageIndex = 24;
					constraintChildNode.Tag = constraint;
					constraintRootNode.Nodes.Add(constraintChildNode);					
				}
				getConstraintsReader.Close();
				if (table.ConstraintsArrayList.Count > 0)
				{
					mainTreeView.SelectedNode.Nodes.Add(constraintRootNode);
				}

				conn.Close();
				table.UILoaded = true;
			}
		}

		/// <summary>
		/// Adds a view's columns straight under its node, without a group node, and reads its
		/// definition. These columns have no Table, so FillColumn later skips its queries for them.
		/// </summary>
		private void FillView()
		{
			View v = (View)mainTreeView.SelectedNode.Tag;
			SQLServer server = v.SQLServer;
			Database database = v.Database;
			if (!v.UILoaded)
			{
				PlayTheSound(0);
				v.ColumnsArrayList.Clear();
				SqlConnection conn = new SqlConnection("Data Source=" + server.Name + ";" + (server.SSPI ? "Integrated Security=SSPI;" : "User Id=" + server.Login + ";Password=" + server.Password) + ";Initial Catalog=" + database.Name + ";");
				conn.Open();
				// Same column query as FillTable's, with distinct added; the rows are added in
				// name order and not sorted again.
				SqlCommand getColumnsCommand = new SqlCommand("select distinct sc.name, (select top 1 st.name from systypes st where sc.xtype = st.xtype) datatype, sc.length, sc.id, sc.colid from syscolumns sc where sc.id = (select id from sysobjects so where so.name=@name) order by sc.name", conn);
				getColumnsCommand.Parameters.AddWithValue("@name", v.Name);
				SqlDataReader getColumnsReader = getColumnsCommand.ExecuteReader();
				while (getColumnsReader.Read())
				{
					Column c = new Column();
					c.Name = getColumnsReader["name"].ToString();
					c.Type = getColumnsReader["datatype"].ToString();
					c.Length = getColumnsReader["length"].ToString();
					c.TableID = (int)getColumnsReader["id"];
					c.ColumnID = Convert.ToInt32(getColumnsReader["colid"]);
					c.View = v;
					c.Database = database;
					c.SQLServer = server;
					v.ColumnsArrayList.Add(c);
					TreeNode columnChildNode = new TreeNode();
					columnChildNode.Text = c.Name;
					columnChildNode.Tag = c;
					columnChildNode.ImageIndex = 13;
					columnChildNode.SelectedImageIndex = 13;
					mainTreeView.SelectedNode.Nodes.Add(columnChildNode);
				}
				getColumnsReader.Close();

				// Rows are read in colid order, so ReadText joins the stored chunks of the
				// definition back in sequence.
				SqlCommand viewAsCommand = new SqlCommand("select text from syscomments sc where id = (select id from sysobjects where name=@name) order by colid", conn);
				viewAsCommand.Parameters.AddWithValue("@name", v.Name);
				v.Code = ReadText(viewAsCommand);
				conn.Close();
				v.UILoaded = true;
			}
		}

		/// <summary>
		/// Loads details only for table columns; for a view column nothing runs and DrawGrid shows
		/// the fields FillView set. Reads the foreign-key target, default text, nullability,
		/// identity, row GUID flag, bound rule and column-level constraints.
		/// </summary>
		private void FillColumn()
		{
			Column c = (Column)mainTreeView.SelectedNode.Tag;
			SQLServer server = c.SQLServer;
			Database database = c.Database;
			if (c.Table != null && !c.UILoaded)
			{
				PlayTheSound(0);
				c.ConstraintsArrayList.Clear();
				SqlConnection conn = new SqlConnection("Data Source=" + server.Name + ";" + (server.SSPI ? "Integrated Security=SSPI;" : "User Id=" + server.Login + ";Password=" + server.Password) + ";Initial Catalog=" + database.Name + ";");
				conn.Open();
				// TableID and ColumnID are the object id and colid saved by FillTable; only the
				// first foreign-key row is read.
				SqlCommand getForeignKeysCommand = new SqlCommand("select object_name(sfks.rkeyid) reftable, (select name from syscolumns where id=sfks.rkeyid and colid=sfks.rkey) refcolumn from sysforeignkeys sfks where fkeyid=" + c.TableID + " and fkey=" + c.ColumnID, conn);
				SqlDataReader getForeignKeysReader = getForeignKeysCommand.ExecuteReader();
				if (getForeignKeysReader.Read())
				{
					c.ForeignKeyTable = getForeignKeysReader["reftable"].ToString();
					c.ForeignKeyColumn = getForeignKeysReader["refcolumn"].ToString();
				}
				getForeignKeysReader.Close();

				SqlCommand getDefaultsCommand = new SqlCommand("select text from syscolumns sc inner join syscomments so on sc.cdefault = so.id where sc.id=object_id(@table) and sc.colid=" + c.ColumnID.ToString(), conn);
				getDefaultsCommand.Parameters.AddWithValue("@table", c.Table.Name);
				// ExecuteScalar returns null when there is no default row, and Default then keeps
				// its earlier value.
				object o = getDefaultsCommand.ExecuteScalar();
				if (o != null)
				{
					c.Default = o.ToString();
				}

				SqlCommand propertiesCommand = new SqlCommand("select columnproperty(object_id(@table), @column, 'AllowsNull') AllowsNulls, columnproperty(object_id(@table), @column, 'IsIdentity') IsIdentity, columnproperty(object_id(@table), @column, 'IsRowGUIDCol') IsRowGUID, ident_seed(@table) identity_seed, ident_incr(@table) identity_increment, (select object_name(sc.domain) from syscolumns sc inner join sysobjects so on sc.domain=so.id where so.type='R' and sc.name=@column and sc.id=object_id(@table)) rulename", conn);
				propertiesCommand.Parameters.AddWithValue("@table", c.Table.Name);
				propertiesCommand.Parameters.AddWithValue("@column", c.Name);
				SqlDataReader propertiesReader = propertiesCommand.ExecuteReader();
				if (propertiesReader.Read())
				{
					if (propertiesReader["AllowsNulls"].ToString() == "1")
					{
						c.AllowsNulls = true;
					}
					if (propertiesReader["IsIdentity"].ToString() == "1")
					{
						c.IsIdentity = true;						
						// ident_seed and ident_incr are read for the whole table but kept only
						// when this column is the identity column.
						c.IdentitySeed = Convert.ToInt32(propertiesReader["identity_seed"]);
						c.IdentityIncrement = Convert.ToInt32(propertiesReader["identity_increment"]);
					}
					if (propertiesReader["IsRowGUID"] != null && propertiesReader["IsRowGUID"].ToString() == "1")
					{
						c.IsRowGUID = true;
					}
					// The bound rule is found by name in the database's loaded rules, and a Rules
					// group is added only for a match, so a rule not in that cached list adds no
					// node.
					if (propertiesReader["rulename"] != null)
					{
						string ruleName = propertiesReader["rulename"].ToString();
						foreach (Rule r in c.Database.RulesArrayList)
						{
							if (r.Name == ruleName)
							{
								c.Rule = r;
								break;
							}
						}
						if (c.Rule != null)
						{
							TreeNode ruleRootNode = new TreeNode("Rules");
							ruleRootNode.ImageIndex = 8;
							ruleRootNode.SelectedImageIndex = 8;
							TreeNode ruleChildNode = new TreeNode(c.Rule.OwnerName + "." + c.Rule.Name);
							ruleChildNode.ImageIndex = 8;
							ruleChildNode.SelectedImageIndex = 8;
							ruleChildNode.Tag = c.Rule;
							ruleRootNode.Nodes.Add(ruleChildNode);
							mainTreeView.SelectedNode.Nodes.Add(ruleRootNode);
						}
					}
				}
				propertiesReader.Close();
									
				TreeNode constraintRootNode = new TreeNode("Constraints");
				constraintRootNode.ImageIndex = 25;
				constraintRootNode.SelectedImageIndex = 25;
				// Same filter as FillTable's table-level query except colid, which here is this
				// column's own, so only constraints bound to it are listed.
				SqlCommand getConstraintsCommand = new SqlCommand("select object_name(sc.constid) constraint_name, text from sysconstraints sc inner join syscomments so on sc.constid = so.id where sc.id = object_id(@table) and sc.colid = (select colid from syscolumns where id=object_id(@table) and name=@column) and sc.status & 5 <> 5 order by constraint_name", conn);
				getConstraintsCommand.Parameters.AddWithValue("@table", c.Table.Name);
				getConstraintsCommand.Parameters.AddWithValue("@column", c.Name);
				SqlDataReader getConstraintsReader = getConstraintsCommand.ExecuteReader();
				while (getConstraintsReader.Read())
				{
					Constraint constraint = new Constraint();
					constraint.Name = getConstraintsReader["constraint_name"].ToString();
					constraint.Code = getConstraintsReader["text"].ToString();
					constraint.Table = c.Table;
					constraint.Column = c;
					constraint.Database = c.Database;
					constraint.SQLServer = c.SQLServer;
					c.ConstraintsArrayList.Add(constraint);
					TreeNode constraintChildNode = new TreeNode(constraint.Name);
					constraintChildNode.ImageIndex = 24;
					constraintChildNode.SelectedImageIndex = 24;
					constraintChildNode.Tag = constraint;
					constraintRootNode.Nodes.Add(constraintChildNode);					
				}
				getConstraintsReader.Close();
				if (c.ConstraintsArrayList.Count > 0)
				{
					mainTreeView.SelectedNode.Nodes.Add(constraintRootNode);
				}
				conn.Close();
				c.UILoaded = true;
			}
		}

		/// <summary>An object's source text, which syscomments keeps in rows of up to 4000
		/// characters.</summary>
		private static string ReadText(SqlCommand command)
		{
			// Runs the command on its already open connection and appends the text column of every
			// row in the order the query sorts them. No rows gives an empty string.
			StringBuilder text = new StringBuilder();
			SqlDataReader reader = command.ExecuteReader();
			while (reader.Read())
			{
				text.Append(reader["text"].ToString());
			}
			// Closing the reader frees the connection for the caller's next command, or for
			// closing it.
			reader.Close();
			return text.ToString();
		}

		/// <summary>
		/// Reads the procedure body once; later selections reuse Code until DoRefresh clears
		/// UILoaded.
		/// </summary>
		private void FillStoredProcedure()
		{
			StoredProcedure sp = (StoredProcedure)mainTreeView.SelectedNode.Tag;
			if (!sp.UILoaded)
			{
				PlayTheSound(0);
				SQLServer server = sp.SQLServer;
				Database database = sp.Database;
				SqlConnection conn = new SqlConnection("Data Source=" + server.Name + ";" + (server.SSPI ? "Integrated Security=SSPI;" : "User Id=" + server.Login + ";Password=" + server.Password) + ";Initial Catalog=" + database.Name + ";");
				conn.Open();
				SqlCommand getSPCodeCommand = new SqlCommand("select sc.text from sysobjects so inner join syscomments sc on so.id = sc.id where so.name=@name order by sc.colid", conn);
				getSPCodeCommand.Parameters.AddWithValue("@name", sp.Name);
				sp.Code = ReadText(getSPCodeCommand);
				sp.UILoaded = true;
				conn.Close();
			}
		}

		/// <summary>
		/// Lists role members as user nodes under the role. Members are matched against the
		/// database's loaded users, so members not in that list, such as nested roles, get no node.
		/// </summary>
		private void FillRole()
		{
			Role r = (Role)mainTreeView.SelectedNode.Tag;
			if (!r.UILoaded)
			{
				PlayTheSound(0);
				r.UsersArrayList.Clear();
				SQLServer server = r.SQLServer;
				Database database = r.Database;
				SqlConnection conn = new SqlConnection("Data Source=" + server.Name + ";" + (server.SSPI ? "Integrated Security=SSPI;" : "User Id=" + server.Login + ";Password=" + server.Password) + ";Initial Catalog=" + database.Name + ";");
				conn.Open();
				SqlCommand getRoleMembersCommand = new SqlCommand("select su.name membername from sysmembers sm inner join sysusers su on su.uid = sm.memberuid where sm.groupuid = (select uid from sysusers where name=@name) order by membername", conn);
				getRoleMembersCommand.Parameters.AddWithValue("@name", r.Name);
				SqlDataReader getRoleMembersReader = getRoleMembersCommand.ExecuteReader();
				while (getRoleMembersReader.Read())
				{
					foreach (User u in database.UsersArrayList)
					{
						if (u.Name == getRoleMembersReader["membername"].ToString())
						{
							r.UsersArrayList.Add(u);
							TreeNode node = new TreeNode(u.Name);					
							node.ImageIndex = 17;
							node.SelectedImageIndex = 17;
							node.Tag = u;
							mainTreeView.SelectedNode.Nodes.Add(node);
							break;
						}
					}
				}
				getRoleMembersReader.Close();
				conn.Close();
				r.UILoaded = true;
			}
		}

		/// <summary>
		/// Reads the trigger's text from syscomments in colid order, once, until DoRefresh clears
		/// UILoaded.
		/// </summary>
		private void FillTrigger()
		{
			Trigger t = (Trigger)mainTreeView.SelectedNode.Tag;
			if (!t.UILoaded)
			{
				PlayTheSound(0);
				SQLServer server = t.SQLServer;
				Database database = t.Database;
				SqlConnection conn = new SqlConnection("Data Source=" + server.Name + ";" + (server.SSPI ? "Integrated Security=SSPI;" : "User Id=" + server.Login + ";Password=" + server.Password) + ";Initial Catalog=" + database.Name + ";");
				conn.Open();
				SqlCommand getTriggerCommand = new SqlCommand("select text from syscomments where id=object_id(@name) order by colid", conn);
				getTriggerCommand.Parameters.AddWithValue("@name", t.Name);
				t.Code = ReadText(getTriggerCommand);
				conn.Close();
				t.UILoaded = true;
			}
		}

		/// <summary>
		/// Lists the objects a user holds permissions on, grouped by object name, since the rows
		/// are ordered by objname. Each group gets one child per action, using the same action and
		/// protecttype handling as FillTable.
		/// </summary>
		private void FillUser()
		{
			User u = (User)mainTreeView.SelectedNode.Tag;
			if (!u.UILoaded)
			{
				PlayTheSound(0);
				u.PermissionsArrayList.Clear();
				SQLServer server = u.SQLServer;
				Database database = u.Database;
				SqlConnection conn = new SqlConnection("Data Source=" + server.Name + ";" + (server.SSPI ? "Integrated Security=SSPI;" : "User Id=" + server.Login + ";Password=" + server.Password) + ";Initial Catalog=" + database.Name + ";");
				conn.Open();
				TreeNode permissionRootNode = new TreeNode("Permissions");
				permissionRootNode.SelectedImageIndex = 23;
				permissionRootNode.ImageIndex = 23;
				SqlCommand getPermissionsCommand = new SqlCommand("select object_name(p.id) objname, so.type objtype, action, protecttype from sysprotects p inner join sysobjects so on p.id = so.id where p.uid = user_id(@name) and p.action in (193, 195, 196, 197, 224, 26) order by objname", conn);
				getPermissionsCommand.Parameters.AddWithValue("@name", u.Name);
				SqlDataReader getPermissionsReader = getPermissionsCommand.ExecuteReader();
				string currentObject = "";
				TreeNode permissionObjectChildNode = null;
				Permission permission = null;
				while (getPermissionsReader.Read())
				{
					if (currentObject != getPermissionsReader["objname"].ToString())
					{
						permission = new Permission();
						currentObject = getPermissionsReader["objname"].ToString();
						permissionObjectChildNode = new TreeNode(currentObject);						
						permissionObjectChildNode.Tag = permission;
						permissionRootNode.Nodes.Add(permissionObjectChildNode);
						// sysobjects.type is a fixed two-character column, so "U " is trimmed
						// before comparing. U, S, P and V objects are linked to the loaded table,
						// procedure or view and take its image; other types keep no link and no
						// set image.
						if (getPermissionsReader["objtype"].ToString().Trim() == "U")
						{
							foreach (Table table in database.UserTablesArrayList)
							{
								if (table.Name == currentObject)
								{
									permission.Table = table;
									permissionObjectChildNode.ImageIndex = 3;
									permissionObjectChildNode.SelectedImageIndex = 3;
									break;
								}
							}
						}
						else if (getPermissionsReader["objtype"].ToString().Trim() == "S")
						{
							foreach (Table table in database.SystemTablesArrayList)
							{
								if (table.Name == currentObject)
								{
									permission.Table = table;
									permissionObjectChildNode.ImageIndex = 5;
									permissionObjectChildNode.SelectedImageIndex = 5;
									break;
								}
							}
						}
						else if (getPermissionsReader["objtype"].ToString().Trim() == "P")
						{
							foreach (StoredProcedure sp in database.StoredProceduresArrayList)
							{
								if (sp.Name == currentObject)
								{
									permission.StoredProcedure = sp;
									permissionObjectChildNode.ImageIndex = 9;
									permissionObjectChildNode.SelectedImageIndex = 9;
									break;
								}
							}
						}
						else if (getPermissionsReader["objtype"].ToString().Trim() == "V")
						{
							foreach (View view in database.ViewsArrayList)
							{
								if (view.Name == currentObject)
								{
									permission.View = view;
									permissionObjectChildNode.ImageIndex = 12;
									permissionObjectChildNode.SelectedImageIndex = 12;
									break;
								}
							}															
						}
						permission.Database = database;
						permission.SQLServer = server;
						u.PermissionsArrayList.Add(permission);
					}
					
					if (getPermissionsReader["action"].ToString() == "26")
					{
						PermType references = new PermType();
						references.Name = "References";
						references.Type = 1;
						// Each PermType points at whichever of Table, StoredProcedure or View its
						// group was linked to; if none was found, all three stay unset.
						if (permission.Table != null)
						{
							references.Table = permission.Table;
						}
						else if (permission.StoredProcedure != null)
						{
							references.StoredProcedure = permission.StoredProcedure;
						}
						else if (permission.View != null)
						{
							references.View = permission.View;
						}
						references.Database = database;
						references.SQLServer = server;
						references.HasAccess = getPermissionsReader["protecttype"].ToString() == "205" || getPermissionsReader["protecttype"].ToString() == "204" ? 1 : getPermissionsReader["protecttype"].ToString() == "206" ? 2 : 0;
						permission.PermTypesArrayList.Add(references);
						TreeNode referencesChildNode = new TreeNode(references.Name);
						if (references.HasAccess == 1)
						{
							referencesChildNode.ImageIndex = 32;
							referencesChildNode.SelectedImageIndex = 32;
						}
						else if (references.HasAccess == 2)
						{
							referencesChildNode.ImageIndex = 33;
							referencesChildNode.SelectedImageIndex = 33;
						}
						else
						{
							referencesChildNode.ImageIndex = 8;
							referencesChildNode.SelectedImageIndex = 8;
						}
						referencesChildNode.Tag = references;
						permissionObjectChildNode.Nodes.Add(referencesChildNode);
					}
					if (getPermissionsReader["action"].ToString() == "193")
					{
						PermType select = new PermType();
						select.Name = "Select";
						select.Type = 2;
						if (permission.Table != null)
						{
							select.Table = permission.Table;
						}
						else if (permission.StoredProcedure != null)
						{
							select.StoredProcedure = permission.StoredProcedure;
						}
						else if (permission.View != null)
						{
							select.View = permission.View;
						}
						select.Database = database;
						select.SQLServer = server;
						select.HasAccess = getPermissionsReader["protecttype"].ToString() == "205" || getPermissionsReader["protecttype"].ToString() == "204" ? 1 : getPermissionsReader["protecttype"].ToString() == "206" ? 2 : 0;
						permission.PermTypesArrayList.Add(select);
						TreeNode selectChildNode = new TreeNode(select.Name);
						if (select.HasAccess == 1)
						{
							selectChildNode.ImageIndex = 32;
							selectChildNode.SelectedImageIndex = 32;
						}
						else if (select.HasAccess == 2)
						{
							selectChildNode.ImageIndex = 33;
							selectChildNode.SelectedImageIndex = 33;
						}
						else
						{
							selectChildNode.ImageIndex = 8;
							selectChildNode.SelectedImageIndex = 8;
						}
						selectChildNode.Tag = select;
						permissionObjectChildNode.Nodes.Add(selectChildNode);
					}
					if (getPermissionsReader["action"].ToString() == "195")
					{
						PermType insert = new PermType();
						insert.Name = "Insert";
						insert.Type = 3;
						if (permission.Table != null)
						{
							insert.Table = permission.Table;
						}
						else if (permission.StoredProcedure != null)
						{
							insert.StoredProcedure = permission.StoredProcedure;
						}
						else if (permission.View != null)
						{
							insert.View = permission.View;
						}
						insert.Database = database;
						insert.SQLServer = server;
						insert.HasAccess = getPermissionsReader["protecttype"].ToString() == "205" || getPermissionsReader["protecttype"].ToString() == "204" ? 1 : getPermissionsReader["protecttype"].ToString() == "206" ? 2 : 0;
						permission.PermTypesArrayList.Add(insert);
						TreeNode insertChildNode = new TreeNode(insert.Name);
						if (insert.HasAccess == 1)
						{
							insertChildNode.ImageIndex = 32;
							insertChildNode.SelectedImageIndex = 32;
						}
						else if (insert.HasAccess == 2)
						{
							insertChildNode.ImageIndex = 33;
							insertChildNode.SelectedImageIndex = 33;
						}
						else
						{
							insertChildNode.ImageIndex = 8;
							insertChildNode.SelectedImageIndex = 8;
						}
						insertChildNode.Tag = insert;
						permissionObjectChildNode.Nodes.Add(insertChildNode);
					}
					if (getPermissionsReader["action"].ToString() == "196")
					{
						PermType delete = new PermType();
						delete.Name = "Delete";
						delete.Type = 5;
						if (permission.Table != null)
						{
							delete.Table = permission.Table;
						}
						else if (permission.StoredProcedure != null)
						{
							delete.StoredProcedure = permission.StoredProcedure;
						}
						else if (permission.View != null)
						{
							delete.View = permission.View;
						}
						delete.Database = database;
						delete.SQLServer = server;
						delete.HasAccess = getPermissionsReader["protecttype"].ToString() == "205" || getPermissionsReader["protecttype"].ToString() == "204" ? 1 : getPermissionsReader["protecttype"].ToString() == "206" ? 2 : 0;
						permission.PermTypesArrayList.Add(delete);
						TreeNode deleteChildNode = new TreeNode(delete.Name);
						if (delete.HasAccess == 1)
						{
							deleteChildNode.ImageIndex = 32;
							deleteChildNode.SelectedImageIndex = 32;
						}
						else if (delete.HasAccess == 2)
						{
							deleteChildNode.ImageIndex = 33;
							deleteChildNode.SelectedImageIndex = 33;
						}
						else
						{
							deleteChildNode.ImageIndex = 8;
							deleteChildNode.SelectedImageIndex = 8;
						}
						deleteChildNode.Tag = delete;
						permissionObjectChildNode.Nodes.Add(deleteChildNode);
					}
					if (getPermissionsReader["action"].ToString() == "197")
					{
						PermType update = new PermType();
						update.Name = "Update";
						update.Type = 4;
						if (permission.Table != null)
						{
							update.Table = permission.Table;
						}
						else if (permission.StoredProcedure != null)
						{
							update.StoredProcedure = permission.StoredProcedure;
						}
						else if (permission.View != null)
						{
							update.View = permission.View;
						}
						update.Database = database;
						update.SQLServer = server;
						update.HasAccess = getPermissionsReader["protecttype"].ToString() == "205" || getPermissionsReader["protecttype"].ToString() == "204" ? 1 : getPermissionsReader["protecttype"].ToString() == "206" ? 2 : 0;
						permission.PermTypesArrayList.Add(update);
						TreeNode updateChildNode = new TreeNode(update.Name);
						if (update.HasAccess == 1)
						{
							updateChildNode.ImageIndex = 32;
							updateChildNode.SelectedImageIndex = 32;
						}
						else if (update.HasAccess == 2)
						{
							updateChildNode.ImageIndex = 33;
							updateChildNode.SelectedImageIndex = 33;
						}
						else
						{
							updateChildNode.ImageIndex = 8;
							updateChildNode.SelectedImageIndex = 8;
						}
						updateChildNode.Tag = update;
						permissionObjectChildNode.Nodes.Add(updateChildNode);
					}
					if (getPermissionsReader["action"].ToString() == "224")
					{
						PermType execute = new PermType();
						execute.Name = "Execute";
						execute.Type = 6;
						if (permission.Table != null)
						{
							execute.Table = permission.Table;
						}
						else if (permission.StoredProcedure != null)
						{
							execute.StoredProcedure = permission.StoredProcedure;
						}
						else if (permission.View != null)
						{
							execute.View = permission.View;
						}
						execute.Database = database;
						execute.SQLServer = server;
						execute.HasAccess = getPermissionsReader["protecttype"].ToString() == "205" || getPermissionsReader["protecttype"].ToString() == "204" ? 1 : getPermissionsReader["protecttype"].ToString() == "206" ? 2 : 0;
						permission.PermTypesArrayList.Add(execute);
						TreeNode executeChildNode = new TreeNode(execute.Name);
						if (execute.HasAccess == 1)
						{
							executeChildNode.ImageIndex = 32;
							executeChildNode.SelectedImageIndex = 32;
						}
						else if (execute.HasAccess == 2)
						{
							executeChildNode.ImageIndex = 33;
							executeChildNode.SelectedImageIndex = 33;
						}
						else
						{
							executeChildNode.ImageIndex = 8;
							executeChildNode.SelectedImageIndex = 8;
						}
						executeChildNode.Tag = execute;
						permissionObjectChildNode.Nodes.Add(executeChildNode);
					}
				}
				getPermissionsReader.Close();
				// The Permissions group is added only when at least one object row was read.
				if (u.PermissionsArrayList.Count > 0)
				{
					mainTreeView.SelectedNode.Nodes.Add(permissionRootNode);
				}
				conn.Close(); 
				u.UILoaded = true;
			}
		}

		/// <summary>
		/// Reads the rule's text from syscomments in colid order, once, until its UILoaded flag is
		/// cleared.
		/// </summary>
		private void FillRule()
		{
			Rule r = (Rule)mainTreeView.SelectedNode.Tag;
			if (!r.UILoaded)
			{
				PlayTheSound(0);
				SQLServer server = r.SQLServer;
				Database database = r.Database;
				SqlConnection conn = new SqlConnection("Data Source=" + server.Name + ";" + (server.SSPI ? "Integrated Security=SSPI;" : "User Id=" + server.Login + ";Password=" + server.Password) + ";Initial Catalog=" + database.Name + ";");
				conn.Open();
				SqlCommand getRuleCommand = new SqlCommand("select text from syscomments where id=object_id(@name) order by colid", conn);
				getRuleCommand.Parameters.AddWithValue("@name", r.Name);
				r.Code = ReadText(getRuleCommand);
				conn.Close();
				r.UILoaded = true;
			}
		}		

		/// <summary>
		/// Reads the function's source by name in colid order, once, for both scalar and table
		/// functions.
		/// </summary>
		private void FillFunction()
		{
			Function f = (Function)mainTreeView.SelectedNode.Tag;
			if (!f.UILoaded)
			{
				PlayTheSound(0);
				SQLServer server = f.SQLServer;
				Database database = f.Database;
				SqlConnection conn = new SqlConnection("Data Source=" + server.Name + ";" + (server.SSPI ? "Integrated Security=SSPI;" : "User Id=" + server.Login + ";Password=" + server.Password) + ";Initial Catalog=" + database.Name + ";");
				conn.Open();
				SqlCommand getFunctionCommand = new SqlCommand("select text from syscomments where id=(select id from sysobjects where name=@name) order by colid", conn);
				getFunctionCommand.Parameters.AddWithValue("@name", f.Name);
				f.Code = ReadText(getFunctionCommand);
				conn.Close();
				f.UILoaded = true;
			}
		}
		#endregion

		#region ToggleMenuVisibility
		/// <summary>
		/// Shows only the actions that fit the selected node. It runs after every Fill and each
		/// time the context menu opens, so main and context items always get the same visibility.
		/// </summary>
		private void ToggleMenuVisibility()
		{
			if (mainTreeView.SelectedNode != null && mainTreeView.SelectedNode.Tag is Database)
			{
				executeSQLMainMenuItem.Visible = true;
			}
			else
			{
				executeSQLMainMenuItem.Visible = false;
			}

			if (mainTreeView.SelectedNode != null && mainTreeView.SelectedNode.Tag is SQLServer)
			{
				editSQLServerPropertiesContextMenuItem.Visible = true;
				editSQLServerPropertiesMainMenuItem.Visible = true;
			}
			else
			{
				editSQLServerPropertiesContextMenuItem.Visible = false;
				editSQLServerPropertiesMainMenuItem.Visible = false;
			}

			// Copy is offered whenever the text box is visible, so it follows the layout Fill
			// chose, not the node type.
			if (mainTextBox.Visible)
			{
				copyStoredProcedureToClipboardContextMenuItem.Visible = true;
				copyStoredProcedureToClipboardMainMenuItem.Visible = true;
			}
			else
			{
				copyStoredProcedureToClipboardContextMenuItem.Visible = false;
				copyStoredProcedureToClipboardMainMenuItem.Visible = false;
			}

			if (mainTreeView.SelectedNode != null && (mainTreeView.SelectedNode.Tag is SQLServer || mainTreeView.SelectedNode.Tag is Database || mainTreeView.SelectedNode.Tag is Table || mainTreeView.SelectedNode.Tag is View || mainTreeView.SelectedNode.Tag is StoredProcedure))
			{
				refreshContextMenuItem.Visible = true;
				refreshMainMenuItem.Visible = true;
			}
			else
			{
				refreshContextMenuItem.Visible = false;
				refreshMainMenuItem.Visible = false;
			}

			// Delete is offered for the types DeleteObject handles; roles, functions, columns,
			// constraints and permissions get no Delete item.
			if (mainTreeView.SelectedNode != null && (mainTreeView.SelectedNode.Tag is SQLServer || mainTreeView.SelectedNode.Tag is Database || mainTreeView.SelectedNode.Tag is Table || mainTreeView.SelectedNode.Tag is View || mainTreeView.SelectedNode.Tag is StoredProcedure || mainTreeView.SelectedNode.Tag is ExtendedStoredProcedure || mainTreeView.SelectedNode.Tag is User || mainTreeView.SelectedNode.Tag is Index || mainTreeView.SelectedNode.Tag is Rule || mainTreeView.SelectedNode.Tag is Trigger))
			{
				deleteMainMenuItem.Visible = true;
				deleteContextMenuItem.Visible = true;
			}
			else
			{
				deleteMainMenuItem.Visible = false;
				deleteContextMenuItem.Visible = false;
			}

			if (mainTreeView.SelectedNode != null && (mainTreeView.SelectedNode.Tag is Table || mainTreeView.SelectedNode.Tag is View || mainTreeView.SelectedNode.Tag is StoredProcedure || mainTreeView.SelectedNode.Tag is ExtendedStoredProcedure || mainTreeView.SelectedNode.Tag is Function))
			{
				changeObjectOwnerMainMenuItem.Visible = true;
				changeObjectOwnerContextMenuItem.Visible = true;
			}
			else
			{
				changeObjectOwnerMainMenuItem.Visible = false;
				changeObjectOwnerContextMenuItem.Visible = false;
			}

			// Create Table depends on the untagged group node whose text is exactly "User Tables",
			// built by FillDatabase; changing that text there would hide this item.
			if (mainTreeView.SelectedNode != null && mainTreeView.SelectedNode.Tag == null && mainTreeView.SelectedNode.Text == "User Tables")
			{
				createTableMainMenuItem.Visible = true;
				createTableContextMenuItem.Visible = true;
			}
			else
			{
				createTableMainMenuItem.Visible = false;
				createTableContextMenuItem.Visible = false;
			}

			if (mainTreeView.SelectedNode != null && mainTreeView.SelectedNode.Tag != null && mainTreeView.SelectedNode.Tag is Table)
			{
				editTableContextMenuItem.Visible = true;
				editTableMainMenuItem.Visible = true;
			}
			else
			{
				editTableContextMenuItem.Visible = false;
				editTableMainMenuItem.Visible = false;
			}

		}
		#endregion
		#region DoRefresh
		/// <summary>
		/// Drops the cached children and clears UILoaded so Fill reloads from the server. Only the
		/// types listed here can be refreshed; any other selection does nothing.
		/// </summary>
		private void DoRefresh()
		{
			if (mainTreeView.SelectedNode != null && (mainTreeView.SelectedNode.Tag is SQLServer || mainTreeView.SelectedNode.Tag is Database || mainTreeView.SelectedNode.Tag is Table || mainTreeView.SelectedNode.Tag is View || mainTreeView.SelectedNode.Tag is StoredProcedure || mainTreeView.SelectedNode.Tag is Role || mainTreeView.SelectedNode.Tag is Trigger))
			{
				mainTreeView.SelectedNode.Nodes.Clear();
				object o = mainTreeView.SelectedNode.Tag;								
				Type type = o.GetType();
				// Reflection looks up a public field named UILoaded. GetField returns null for a
				// property or a missing field, and SetValue would then throw, so every type
				// accepted above must declare it as a public field.
				FieldInfo uiLoadedField = type.GetField("UILoaded");
				uiLoadedField.SetValue(o, false);
				if (o is SQLServer)
				{
					SQLServer sqlServer = (SQLServer)o;
					sqlServer.DatabasesArrayList.Clear();
				}
				if (o is Database)
				{
					Database database = (Database)o;
					database.StoredProceduresArrayList.Clear();
					database.SystemTablesArrayList.Clear();
					database.UserTablesArrayList.Clear();
					database.ViewsArrayList.Clear();
					database.UsersArrayList.Clear();
					database.RolesArrayList.Clear();
				}
				// Table and View both expose a public ColumnsArrayList field, read the same way;
				// their other lists are cleared by their loader when it runs.
				if (o is Table || o is View)
				{
					FieldInfo columnsArrayListField = type.GetField("ColumnsArrayList");
					ArrayList columnsArrayList = (ArrayList)columnsArrayListField.GetValue(o);
					columnsArrayList.Clear();
				}
				if (o is Role)
				{
					Role role = (Role)o;
					role.UsersArrayList.Clear();
				}
				// Fill reloads because UILoaded is now false, then redraws and updates the menus.
				Fill();
			}
		}
		#endregion
		#region CopyStoredProcedureToClipboard
		/// <summary>
		/// Copies the selected object's public Code field when its type has one, e.g. procedure,
		/// view, trigger, rule or function text; otherwise the text box contents, such as a column
		/// or user summary.
		/// </summary>
		private void CopyStoredProcedureToClipboard()
		{
			object o = mainTreeView.SelectedNode.Tag;
			Type type = o.GetType();
			FieldInfo codeField = type.GetField("Code");
			Clipboard.SetDataObject(codeField != null ? codeField.GetValue(o).ToString() : mainTextBox.Text);
		}
		#endregion
		private void refreshContextMenuItem_Click(object sender, System.EventArgs e)
		{
			DoRefresh();
		}

		private void refreshMainMenuItem_Click(object sender, System.EventArgs e)
		{
			DoRefresh();
		}		

		private void copyStoredProcedureToClipboardMainMenuItem_Click(object sender, System.EventArgs e)
		{
			CopyStoredProcedureToClipboard();
		}

		private void copyStoredProcedureToClipboardContextMenuItem_Click(object sender, System.EventArgs e)
		{
			CopyStoredProcedureToClipboard();
		}

		#region mainTreeView_AfterSelect
		private void mainTreeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// The selection sound plays before Fill, so a loader's own chime follows it.
			PlayTheSound(1);
			Fill();
		}
		#endregion
		private void addNewSQLServerContextMenuItem_Click(object sender, System.EventArgs e)
		{
			AddNewSQLServer();
		}

		private void addNewSQLServerMainMenuItem_Click(object sender, System.EventArgs e)
		{
			AddNewSQLServer();
		}

		private void mainContextMenu_Popup(object sender, System.EventArgs e)
		{
			ToggleMenuVisibility();
		}

		private void editSQLServerPropertiesContextMenuItem_Click(object sender, System.EventArgs e)	
		{
			EditSQLServerProperties();
		}

		private void editSQLServerPropertiesMainMenuItem_Click(object sender, System.EventArgs e)
		{
			EditSQLServerProperties();
		}

		/// <summary>
		/// Reapplies the last layout so grid heights follow the new panel height, then reruns Fill;
		/// cached objects redraw without a query.
		/// </summary>
		private void mainPanel_Resize(object sender, System.EventArgs e)
		{
			ToggleDataGridTextBoxVisibility(-1);
			Fill();
		}

		private void aboutMainMenuItem_Click(object sender, System.EventArgs e)
		{
			AboutForm af = new AboutForm();
			af.ShowDialog();
		}

		#region DeleteObject
		/// <summary>
		/// Deletes the selected object after a yes/no prompt. A server is removed only from the
		/// saved list and the registry; anything else is dropped on its server by a DROP statement
		/// or system procedure, then removed from its model list and the tree. Declining the prompt
		/// changes nothing.
		/// </summary>
		private void DeleteObject()
		{
			if (mainTreeView.SelectedNode != null && mainTreeView.SelectedNode.Tag != null)
			{
				if (mainTreeView.SelectedNode.Tag is SQLServer)
				{
					SQLServer s = (SQLServer)mainTreeView.SelectedNode.Tag;
					if (MessageBox.Show("Are you sure you want to delete SQL Server " + s.Name + "?", "SQL Server Commander", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						// Removing a server touches only local state; nothing is sent to the
						// server, and the early return skips the later type checks.
						SQLServersArrayList.Remove(s);
						RegistryKey SQLServerCommanderKey = Registry.CurrentUser.OpenSubKey("SQL Server Commander", true);
						DeleteServerKey(SQLServerCommanderKey, s.Name);
						mainTreeView.SelectedNode.Parent.Nodes.Remove(mainTreeView.SelectedNode);
						return;
					}
				}
				
				if (mainTreeView.SelectedNode.Tag is Database)
				{
					Database d = (Database)mainTreeView.SelectedNode.Tag;
					if (MessageBox.Show("Are you sure you want to delete database " + d.Name + "?", "SQL Server Commander", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						SQLServer s = d.SQLServer;
						// DROP DATABASE runs from master, not from inside the database being
						// dropped.
						SqlConnection conn = new SqlConnection("Data Source=" + s.Name + ";" + (s.SSPI ? "Integrated Security=SSPI;" : "User Id=" + s.Login + ";Password=" + s.Password) + ";Initial Catalog=master;");
						conn.Open();
						SqlCommand deleteDbCommand = new SqlCommand("drop database " + QuoteName(d.Name), conn);
						deleteDbCommand.ExecuteNonQuery();
						conn.Close();
						s.DatabasesArrayList.Remove(d);
						mainTreeView.SelectedNode.Parent.Nodes.Remove(mainTreeView.SelectedNode);						
					}
				}

				if (mainTreeView.SelectedNode.Tag is Table)
				{
					Table t = (Table)mainTreeView.SelectedNode.Tag;
					if (MessageBox.Show("Are you sure you want to delete table " + t.Name + "?", "SQL Server Commander", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						SQLServer s = t.SQLServer;
						Database d = t.Database;
						SqlConnection conn = new SqlConnection("Data Source=" + s.Name + ";" + (s.SSPI ? "Integrated Security=SSPI;" : "User Id=" + s.Login + ";Password=" + s.Password) + ";Initial Catalog=" + d.Name + ";");
						conn.Open();
						// Both parts go through QuoteName, e.g. owner dbo and table a]b give
						// [dbo].[a]]b].
						SqlCommand deleteTableCommand = new SqlCommand("drop table " + QuoteName(t.OwnerName) + "." + QuoteName(t.Name), conn);
						deleteTableCommand.ExecuteNonQuery();
						conn.Close();

						// IsUserTable, set by FillDatabase, chooses which of the two cached lists
						// held this table.
						if (t.IsUserTable)
						{
							d.UserTablesArrayList.Remove(t);
						}
						else
						{
							d.SystemTablesArrayList.Remove(t);
						}
						mainTreeView.SelectedNode.Parent.Nodes.Remove(mainTreeView.SelectedNode);
					}
				}

				if (mainTreeView.SelectedNode.Tag is StoredProcedure)
				{
					StoredProcedure sp = (StoredProcedure)mainTreeView.SelectedNode.Tag;
					if (MessageBox.Show("Are you sure you want to delete stored procedure " + sp.Name + "?", "SQL Server Commander", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						SQLServer s = sp.SQLServer;
						Database d = sp.Database;
						SqlConnection conn = new SqlConnection("Data Source=" + s.Name + ";" + (s.SSPI ? "Integrated Security=SSPI;" : "User Id=" + s.Login + ";Password=" + s.Password) + ";Initial Catalog=" + d.Name + ";");
						conn.Open();
						SqlCommand deleteSPCommand = new SqlCommand("drop procedure " + QuoteName(sp.OwnerName) + "." + QuoteName(sp.Name), conn);
						deleteSPCommand.ExecuteNonQuery();
						conn.Close();
						d.StoredProceduresArrayList.Remove(sp);
						mainTreeView.SelectedNode.Parent.Nodes.Remove(mainTreeView.SelectedNode);						
					}
				}

				if (mainTreeView.SelectedNode.Tag is ExtendedStoredProcedure)
				{
					ExtendedStoredProcedure sp = (ExtendedStoredProcedure)mainTreeView.SelectedNode.Tag;
					if (MessageBox.Show("Are you sure you want to delete extended stored procedure " + sp.Name + "?", "SQL Server Commander", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						SQLServer s = sp.SQLServer;
						Database d = sp.Database;
						SqlConnection conn = new SqlConnection("Data Source=" + s.Name + ";" + (s.SSPI ? "Integrated Security=SSPI;" : "User Id=" + s.Login + ";Password=" + s.Password) + ";Initial Catalog=" + d.Name + ";");
						conn.Open();
						SqlCommand deleteSPCommand = new SqlCommand("drop procedure " + QuoteName(sp.OwnerName) + "." + QuoteName(sp.Name), conn);
						deleteSPCommand.ExecuteNonQuery();
						conn.Close();
						d.ExtendedStoredProceduresArrayList.Remove(sp);
						mainTreeView.SelectedNode.Parent.Nodes.Remove(mainTreeView.SelectedNode);						
					}
				}

				if (mainTreeView.SelectedNode.Tag is View)
				{
					View v = (View)mainTreeView.SelectedNode.Tag;
					if (MessageBox.Show("Are you sure you want to delete view " + v.Name + "?", "SQL Server Commander", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						SQLServer s = v.SQLServer;
						Database d = v.Database;
						SqlConnection conn = new SqlConnection("Data Source=" + s.Name + ";" + (s.SSPI ? "Integrated Security=SSPI;" : "User Id=" + s.Login + ";Password=" + s.Password) + ";Initial Catalog=" + d.Name + ";");
						conn.Open();
						SqlCommand deleteViewCommand = new SqlCommand("drop view " + QuoteName(v.OwnerName) + "." + QuoteName(v.Name), conn);
						deleteViewCommand.ExecuteNonQuery();
						conn.Close();
						d.ViewsArrayList.Remove(v);
						mainTreeView.SelectedNode.Parent.Nodes.Remove(mainTreeView.SelectedNode);						
					}
				}

				if (mainTreeView.SelectedNode.Tag is Index)
				{
					Index i = (Index)mainTreeView.SelectedNode.Tag;
					if (MessageBox.Show("Are you sure you want to delete index " + i.Name + "?", "SQL Server Commander", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						SQLServer s = i.SQLServer;
						Database d = i.Database;
						SqlConnection conn = new SqlConnection("Data Source=" + s.Name + ";" + (s.SSPI ? "Integrated Security=SSPI;" : "User Id=" + s.Login + ";Password=" + s.Password) + ";Initial Catalog=" + d.Name + ";");
						conn.Open();
						// The index is named as table.index, the form this DROP INDEX statement
						// takes.
						SqlCommand deleteIndexCommand = new SqlCommand("drop index " + QuoteName(i.Table.Name) + "." + QuoteName(i.Name), conn);
						deleteIndexCommand.ExecuteNonQuery();
						conn.Close();
						i.Table.IndexesArrayList.Remove(i);
						mainTreeView.SelectedNode.Parent.Nodes.Remove(mainTreeView.SelectedNode);						
					}
				}

				if (mainTreeView.SelectedNode.Tag is Rule)
				{
					Rule r = (Rule)mainTreeView.SelectedNode.Tag;
					if (MessageBox.Show("Are you sure you want to delete rule " + r.Name + "?", "SQL Server Commander", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						SQLServer s = r.SQLServer;
						Database d = r.Database;
						SqlConnection conn = new SqlConnection("Data Source=" + s.Name + ";" + (s.SSPI ? "Integrated Security=SSPI;" : "User Id=" + s.Login + ";Password=" + s.Password) + ";Initial Catalog=" + d.Name + ";");
						conn.Open();
						// A second connection is needed because conn keeps the usage reader open
						// while each sp_unbindrule runs; conn2 runs the unbinds.
						SqlConnection conn2 = new SqlConnection("Data Source=" + s.Name + ";" + (s.SSPI ? "Integrated Security=SSPI;" : "User Id=" + s.Login + ";Password=" + s.Password) + ";Initial Catalog=" + d.Name + ";");
						conn2.Open();
						// A rule has to be unbound from every user-table column and user data type
						// bound to it before DROP RULE succeeds. Columns are passed to
						// sp_unbindrule as table.column.
						SqlCommand getColumnUsageCommand = new SqlCommand("select so.name tablename, sc.name colname from syscolumns sc inner join sysobjects so on sc.id = so.id where domain = object_id(@name) and so.type='U'", conn);
						getColumnUsageCommand.Parameters.AddWithValue("@name", r.Name);
						SqlDataReader getColumnUsageReader = getColumnUsageCommand.ExecuteReader();
						while (getColumnUsageReader.Read())
						{
							SqlCommand unbindRuleOnColumnCommand = new SqlCommand("exec sp_unbindrule @name", conn2);
							unbindRuleOnColumnCommand.Parameters.AddWithValue("@name", getColumnUsageReader["tablename"].ToString() + "." + getColumnUsageReader["colname"].ToString());
							unbindRuleOnColumnCommand.ExecuteNonQuery();
						}
						getColumnUsageReader.Close();

						SqlCommand getDatatypeUsageCommand = new SqlCommand("select name from systypes where domain = object_id(@name)", conn);
						getDatatypeUsageCommand.Parameters.AddWithValue("@name", r.Name);
						SqlDataReader getDatatypeUsageReader = getDatatypeUsageCommand.ExecuteReader();
						while (getDatatypeUsageReader.Read())
						{
							SqlCommand unbindRuleOnDatatypeCommand = new SqlCommand("exec sp_unbindrule @name", conn2);
							unbindRuleOnDatatypeCommand.Parameters.AddWithValue("@name", getDatatypeUsageReader["name"].ToString());
							unbindRuleOnDatatypeCommand.ExecuteNonQuery();
						}
						getDatatypeUsageReader.Close();
						conn2.Close();

						// The drop runs on conn after both usage readers are closed.
						SqlCommand deleteRuleCommand = new SqlCommand("drop rule " + QuoteName(r.Name), conn);
						deleteRuleCommand.ExecuteNonQuery();
						conn.Close();
						mainTreeView.SelectedNode.Parent.Nodes.Remove(mainTreeView.SelectedNode);						
					}
				}

				if (mainTreeView.SelectedNode.Tag is Trigger)
				{
					Trigger t = (Trigger)mainTreeView.SelectedNode.Tag;
					if (MessageBox.Show("Are you sure you want to delete trigger " + t.Name + "?", "SQL Server Commander", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						SQLServer s = t.SQLServer;
						Database d = t.Database;
						SqlConnection conn = new SqlConnection("Data Source=" + s.Name + ";" + (s.SSPI ? "Integrated Security=SSPI;" : "User Id=" + s.Login + ";Password=" + s.Password) + ";Initial Catalog=" + d.Name + ";");
						conn.Open();
						SqlCommand deleteTriggerCommand = new SqlCommand("drop trigger " + QuoteName(t.Name), conn);
						deleteTriggerCommand.ExecuteNonQuery();
						conn.Close();
						mainTreeView.SelectedNode.Parent.Nodes.Remove(mainTreeView.SelectedNode);						
					}
				}

				if (mainTreeView.SelectedNode.Tag is User)
				{
					User u = (User)mainTreeView.SelectedNode.Tag;
					if (MessageBox.Show("Are you sure you want to delete user " + u.Name + "?", "SQL Server Commander", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						SQLServer s = u.SQLServer;
						Database d = u.Database;
						SqlConnection conn = new SqlConnection("Data Source=" + s.Name + ";" + (s.SSPI ? "Integrated Security=SSPI;" : "User Id=" + s.Login + ";Password=" + s.Password) + ";Initial Catalog=" + d.Name + ";");
						conn.Open();
						// sp_revokedbaccess removes the user from this database; the server login
						// is left as it is.
						SqlCommand deleteUserCommand = new SqlCommand("exec sp_revokedbaccess @name", conn);
						deleteUserCommand.Parameters.AddWithValue("@name", u.Name);
						deleteUserCommand.ExecuteNonQuery();
						conn.Close();
						mainTreeView.SelectedNode.Parent.Nodes.Remove(mainTreeView.SelectedNode);						
					}
				}
			}
		}
		#endregion

		#region CreateTable
		/// <summary>
		/// Expects the selected node to be the "User Tables" group, so its parent's Tag is the
		/// Database. A new Table carrying server and database goes to the dialog; the tree is not
		/// refreshed afterwards.
		/// </summary>
		private void CreateTable()
		{
			if (mainTreeView.SelectedNode.Parent.Tag is Database)
            {
				Database d = (Database)mainTreeView.SelectedNode.Parent.Tag;
				CreateTableForm ctf = new CreateTableForm();
				Table t = new Table();
				t.SQLServer = d.SQLServer;
				t.Database = d;
				ctf.Table = t;
				ctf.ShowDialog();
			}
		}
		#endregion

		#region EditTable
		/// <summary>
		/// Opens the same dialog on the selected Table object, already loaded; the menu item shows
		/// only while a Table is selected.
		/// </summary>
		private void EditTable()
		{
			CreateTableForm ctf = new CreateTableForm();
			ctf.Table = (Table)mainTreeView.SelectedNode.Tag;
			ctf.ShowDialog();
		}
		#endregion

		private void deleteContextMenuItem_Click(object sender, System.EventArgs e)
		{
			DeleteObject();
		}

		private void deleteMainMenuItem_Click(object sender, System.EventArgs e)
		{
			DeleteObject();
		}

		private void soundMainMenuItem_Click(object sender, System.EventArgs e)
		{
			// The flag and the menu text change together, so the text always names the action the
			// next click takes.
			if (isSoundEnabled)
			{
				isSoundEnabled = false;
				soundMainMenuItem.Text = "Turn Sound On";
			}
			else
			{
				isSoundEnabled = true;
				soundMainMenuItem.Text = "Turn Sound Off";
			}
		}

		/// <summary>
		/// Hands the selected object to the dialog. A Yes result reads the object's public Database
		/// field through reflection and clears that database's UILoaded, so its children reload the
		/// next time the database node is filled; the tree shown now is not rebuilt.
		/// </summary>
		private void changeObjectOwnerContextMenuItem_Click(object sender, System.EventArgs e)
		{
			ChangeObjectOwnerForm frmChangeObjectOwner = new ChangeObjectOwnerForm();
			frmChangeObjectOwner.DatabaseObject = mainTreeView.SelectedNode.Tag;
			if (frmChangeObjectOwner.ShowDialog() == DialogResult.Yes)
			{
				object o = mainTreeView.SelectedNode.Tag;
				Type type = o.GetType();
				FieldInfo databaseField = type.GetField("Database");
				Database database = (Database)databaseField.GetValue(o);
				database.UILoaded = false;
			}
		}

		private void createTableMainMenuItem_Click(object sender, System.EventArgs e)
		{
			CreateTable();
		}

		private void createTableContextMenuItem_Click(object sender, System.EventArgs e)
		{
			CreateTable();
		}

		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// The toolbar has a single button, so this is the only action it triggers.
			if (e.Button == addSQLServerButton)
			{
				AddNewSQLServer();
			}
		}

		private void editTableMainMenuItem_Click(object sender, System.EventArgs e)
		{
			EditTable();
		}

		private void editTableContextMenuItem_Click(object sender, System.EventArgs e)
		{
			EditTable();
		}

		private void executeSQLMainMenuItem_Click(object sender, System.EventArgs e)
		{
			// The menu item is shown only while a Database is selected, so the cast holds; the
			// dialog gets both the database and its server for its connection.
			Database d = (Database)mainTreeView.SelectedNode.Tag;
			ExecuteSQLForm esf = new ExecuteSQLForm();
			esf.Database = d;
			esf.SQLServer = d.SQLServer;
			esf.ShowDialog();
		}
	}
}
