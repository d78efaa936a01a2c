/*
 * These tests cover the table designer form and the type converters behind its property grid. Some
 * build a form offline through Form and check the generated script or the record of dropped
 * columns. Others run against the session's Shop database, which holds the tables Parent and
 * Child, and check the result with Scalar queries. Click calls the toolbar handler with a button's
 * click event arguments. AddColumn relies on the form selecting each new column in its property
 * grid.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using SQLSeverConsole;
using Xunit;

namespace SQLServerCommander.Tests
{
	public class TableTests
	{
		static void Click(Form form, string button)
		{
			// The handler is called by name with event arguments built around the named button,
			// just as a real click would raise it.
			Dialogs.Call(form, "toolBar1_ButtonClick", null, new ToolBarButtonClickEventArgs(Dialogs.Control<ToolBarButton>(form, button)));
		}

		static Column AddColumn(Form form, string name, string type, string length = "")
		{
			Click(form, "addColumnToolBarButton");
			// The returned Column is the object the form holds, so properties set on it later
			// reach the generated script.
			Column column = (Column)Dialogs.Control<PropertyGrid>(form, "propertyGrid").SelectedObject;
			column.Name = name;
			column.Type = type;
			column.Length = length;
			return column;
		}

		static CreateTableForm Form(params Column[] columns)
		{
			CreateTableForm form = new CreateTableForm();
			Table table = new Table();
			table.Name = "T]1"; // a closing bracket, which the script must escape
			table.OwnerName = "dbo";
			table.ColumnsArrayList.AddRange(columns);
			form.Table = table;
			return form;
		}

		[Fact]
		public void ShowSqlBuildsTheCreateTableScript()
		{
			using (CreateTableForm form = Form())
			{
				Column a = AddColumn(form, "a", "decimal");
				a.Precision = 10;
				a.Scale = 2;
				a.IsPrimaryKey = true;
				a.AllowsNulls = true;
				Column b = AddColumn(form, "b", "nvarchar", "5");
				b.AllowsNulls = true;
				b.ForeignKeyTable = "P";
				Column c = AddColumn(form, "c", "int", "4");
				c.ForeignKeyTable = "P";
				c.ForeignKeyColumn = "Id";
				c.Default = "0";
				c.IsIdentity = true;
				c.IdentitySeed = 1;
				c.IdentityIncrement = 2;
				Click(form, "showSQLToolBarButton");
				// The escaped name doubles the bracket. Column a becomes NOT NULL as a primary key
				// despite AllowsNulls. Column b gets no REFERENCES clause, having a table but no
				// column. Column c shows no length for int and orders DEFAULT, IDENTITY, NOT FOR
				// REPLICATION, then REFERENCES. The key constraint is named after the table plus
				// _PK.
				Assert.Equal("Create Table dbo.[T]]1]\r\n(\r\n\ta decimal(10, 2) NOT NULL ,\r\n\tb nvarchar(5) NULL ,\r\n\tc int DEFAULT 0 IDENTITY (1, 2) NOT FOR REPLICATION NOT NULL REFERENCES P(Id) ,\r\n\tCONSTRAINT [T]]1_PK] PRIMARY KEY (a)\r\n)\r\n",
					Dialogs.Control<TextBox>(form, "mainTextBox").Text);
			}
		}

		[Fact]
		public void DeletedColumnsAreRecordedOnlyWhenTheyExisted()
		{
			Column first = new Column { Name = "first", Type = "int" };
			Column second = new Column { Name = "second", Type = "int" };
			using (CreateTableForm form = Form(first, second))
			{
				ArrayList dropped = Dialogs.Control<ArrayList>(form, "arlDroppedColumns");
				ArrayList columns = ((Table)form.Table).ColumnsArrayList;
				Click(form, "deleteColumnToolBarButton");
				AddColumn(form, "added", "int");
				Click(form, "deleteColumnToolBarButton");
				// Only the columns the table came with are recorded as dropped, in deletion order;
				// the column added in the form is never recorded.
				Assert.Equal(new[] { first }, dropped.Cast<Column>().ToArray());
				Click(form, "deleteColumnToolBarButton");
				Assert.Equal(new[] { first, second }, dropped.Cast<Column>().ToArray());
				// The one column left is the added one, flagged as new.
				Assert.True(((Column)columns.Cast<Column>().Single()).IsNewColumn);
			}
		}

		/// <summary>
		/// The converters read only Instance; the other members return null or do nothing.
		/// </summary>
		class Context : ITypeDescriptorContext
		{
			public object Instance { get; set; }
			public IContainer Container { get { return null; } }
			public PropertyDescriptor PropertyDescriptor { get { return null; } }
			public void OnComponentChanged() { }
			public bool OnComponentChanging() { return true; }
			public object GetService(Type serviceType) { return null; }
		}

		[Fact]
		public void DropDownsListTypesTablesAndMatchingColumns()
		{
			using (Session session = new Session())
			{
				session.Select(session.ServerName, "Shop");
				Database database = (Database)session.Tree.SelectedNode.Tag;
				// The column carries its server and database so the converters can query them;
				// ForeignKeyTable picks the table whose columns are offered.
				Column column = new Column { SQLServer = database.SQLServer, Database = database, Type = "int", ForeignKeyTable = "Parent" };
				Context context = new Context { Instance = column };
				Assert.Contains("nvarchar", new ColumnDataTypeConverter().GetStandardValues(context).Cast<string>());
				// The table list starts with a placeholder entry, followed by the database's
				// tables.
				Assert.Equal(new[] { "<No Table Selected>", "Child", "Parent" }, new ColumnFKTableListTypeConverter().GetStandardValues(context).Cast<string>().ToArray());
				Assert.Equal(new[] { "Id" }, new ColumnFKColumnsListTypeConverter().GetStandardValues(context).Cast<string>().ToArray());
				// Each drop-down gives its connection back to the pool, so opening them again connects no more.
				int connections = session.Server.Connections;
				for (int i = 0; i < 5; i++)
				{
					new ColumnDataTypeConverter().GetStandardValues(context);
					new ColumnFKColumnsListTypeConverter().GetStandardValues(context);
				}
				Assert.Equal(connections, session.Server.Connections);
			}
		}

		/// <summary>
		/// One deferred step types each name in turn and presses OK. With "", "Parent", "Item", the
		/// empty name and the existing table are refused before Item is accepted.
		/// </summary>
		static Action<Form> Name(params string[] names)
		{
			return form => Dialogs.Later(form, () =>
			{
				foreach (string name in names)
				{
					Dialogs.Control<TextBox>(form, "tableNameTextBox").Text = name;
					Dialogs.Control<Button>(form, "okButton").PerformClick();
				}
			});
		}

		[Fact]
		public void CreatedTableIsOnTheServerAndInTheTree()
		{
			using (Session session = new Session())
			{
				session.Select(session.ServerName, "Shop", "User Tables");
				// The callbacks answer, in order: the name form, the two refusals, the designer, a
				// message, and the confirmation.
				System.Collections.Generic.List<string> texts = Dialogs.Answer(() => session.Invoke("CreateTable"), Name("", "Parent", "Item"), Dialogs.Ok, Dialogs.Ok, form => Dialogs.Later(form, () =>
				{
					Column id = AddColumn(form, "ItemId", "int");
					id.IsPrimaryKey = true;
					id.IsIdentity = true;
					id.IdentitySeed = 1;
					id.IdentityIncrement = 1;
					AddColumn(form, "Title", "nvarchar", "30").Default = "'untitled'";
					Column parent = AddColumn(form, "ParentId", "int");
					parent.ForeignKeyTable = "Parent";
					parent.ForeignKeyColumn = "Id";
					// The first create click is answered with Ok after the compile message; the
					// second brings the confirmation answered with Yes.
					Click(form, "createTableToolBarButton");
					Click(form, "createTableToolBarButton");
					form.Close();
				}), Dialogs.Ok, Dialogs.Yes);
				Assert.Equal(new[] { "Please enter a table name.", "This name is already in use in the database.  Please enter another name for the table.", "You have to first compile the SQL.", "Are you sure you want to create this table?" }, new[] { texts[1], texts[2], texts[4], texts[5] });
				session.Select(session.ServerName, "Shop");
				session.Invoke("DoRefresh");
				TreeNode table = session.Select(session.ServerName, "Shop", "User Tables", "dbo.Item");
				Assert.Equal(new[] { "ItemId", "ParentId", "Title" }, Session.Names(Session.Child(table, "Columns")));
				session.Select(session.ServerName, "Shop", "User Tables", "dbo.Item", "Columns", "ItemId");
				Assert.Equal("ItemId int[4] Primary Key\r\n\r\nDoes not allow Nulls\r\nIdentity(Seed=1, Increment=1)", session.Text.Text);
				session.Select(session.ServerName, "Shop", "User Tables", "dbo.Item", "Columns", "ParentId");
				Assert.StartsWith("ParentId int[4] References Parent(Id)", session.Text.Text);
				session.Select(session.ServerName, "Shop", "User Tables", "dbo.Item", "Columns", "Title");
				Assert.Contains("Default: 'untitled'", session.Text.Text);
				// ItemId is filled by the identity, so the insert gives only Title and ParentId.
				Assert.Equal(1L, session.Scalar("Shop", "insert into Item (Title, ParentId) values ('a', 10); select count(*) from Item"));
			}
		}

		static Action<Form> EditAndCreate()
		{
			return form => Dialogs.Later(form, () =>
			{
				AddColumn(form, "Note", "nvarchar", "10").AllowsNulls = true;
				// Showing the SQL before creating lets a single create click reach the
				// confirmations.
				Click(form, "showSQLToolBarButton");
				Click(form, "createTableToolBarButton");
				form.Close();
			});
		}

		[Fact]
		public void EditedTableIsRecreated()
		{
			using (Session session = new Session())
			{
				session.Select(session.ServerName, "Shop", "User Tables", "dbo.Child");
				Dialogs.Answer(() => session.Invoke("EditTable"), EditAndCreate(), Dialogs.Yes, Dialogs.Yes);
				// After recreation, Child has four columns, one of them Note.
				Assert.Equal(4L, session.Scalar("Shop", "select count(*) from syscolumns where id = object_id('Child')"));
				Assert.Equal(1L, session.Scalar("Shop", "select count(*) from syscolumns where id = object_id('Child') and name = 'Note'"));
			}
		}

		[Fact]
		public void EditingAReferencedTableShowsTheRefusal()
		{
			using (Session session = new Session())
			{
				session.Select(session.ServerName, "Shop", "User Tables", "dbo.Parent");
				System.Collections.Generic.List<string> texts = Dialogs.Answer(() => session.Invoke("EditTable"), EditAndCreate(), Dialogs.Yes, Dialogs.Yes, Dialogs.Ok);
				// Parent is referenced by a foreign key, so dropping it for recreation fails, and
				// the table keeps its old columns without Note.
				Assert.Contains("Could not drop object 'Parent' because it is referenced by a FOREIGN KEY constraint.", texts[3]);
				Assert.Equal(0L, session.Scalar("Shop", "select count(*) from syscolumns where id = object_id('Parent') and name = 'Note'"));
			}
		}
	}
}
