using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SQLServerCommander.Tests
{
	public class BrowseTests
	{
		/// <summary>
		/// The cast assumes the grid is bound to a DataTable and throws otherwise. The cells are
		/// returned as raw objects, so callers compare them against object arrays such as {
		/// "Child", "Parent" }.
		/// </summary>
		static object[] Column(Session session, string grid, string column)
		{
			DataTable table = (DataTable)session.Get<DataGrid>(grid).DataSource;
			return table.Rows.Cast<DataRow>().Select(r => r[column]).ToArray();
		}

		[Fact]
		public void DatabaseNodeShowsItsGroupsAndGrids()
		{
			using (Session session = new Session())
			{
				TreeNode database = session.Select(session.ServerName, "Shop");
				Assert.Equal(new[] { "User Tables", "System Tables", "Stored Procedures", "Extended Stored Procedures", "Views", "Users", "Roles", "Rules", "Scalar Functions", "Table Functions" }, Session.Names(database));
				Assert.Equal(new[] { "dbo.Child", "dbo.Parent" }, Session.Names(Session.Child(database, "User Tables")));
				Assert.Contains("dbo.sysobjects", Session.Names(Session.Child(database, "System Tables")));
				Assert.Equal(new[] { "dbo.Twice" }, Session.Names(Session.Child(database, "Scalar Functions")));
				// For a selected database, mainDataGrid1 is expected to list the user tables,
				// mainDataGrid3 the stored procedures and mainDataGrid4 the views, each sorted by
				// name.
				Assert.Equal(new object[] { "Child", "Parent" }, Column(session, "mainDataGrid1", "Name"));
				Assert.Equal(new object[] { "dbo", "dbo" }, Column(session, "mainDataGrid1", "Owner"));
				Assert.Equal(new object[] { "AllChildren", "ListParents" }, Column(session, "mainDataGrid3", "Name"));
				Assert.Equal(new object[] { "ParentView" }, Column(session, "mainDataGrid4", "Name"));
			}
		}

		[Fact]
		public void TableNodeShowsColumnsKeyFirstIndexesTriggersAndConstraints()
		{
			using (Session session = new Session())
			{
				TreeNode table = session.Select(session.ServerName, "Shop", "User Tables", "dbo.Child");
				Assert.Equal(new[] { "Columns", "Indexes", "Triggers", "Constraints" }, Session.Names(table));
				Assert.Equal(new[] { "RowNo", "ParentId", "Qty" }, Session.Names(Session.Child(table, "Columns")));
				// The key column RowNo comes first among the columns and is expected to carry
				// image 7, the key-column icon.
				Assert.Equal(7, Session.Child(Session.Child(table, "Columns"), "RowNo").ImageIndex);
				Assert.Equal(new[] { "ParentId" }, Session.Names(Session.Child(Session.Child(table, "Indexes"), "IX_Child_Parent")));
				Assert.Equal(new object[] { "RowNo", "ParentId", "Qty" }, Column(session, "mainDataGrid1", "Name"));
				Assert.Equal(new object[] { "int[4]", "int[4]", "int[4]" }, Column(session, "mainDataGrid1", "Type"));
				Assert.Equal(new object[] { "Child_PK", "IX_Child_Parent" }, Column(session, "mainDataGrid2", "Name"));
				Assert.Equal(new object[] { "Child_Insert" }, Column(session, "mainDataGrid3", "Name"));
				// Selecting a check constraint fills the text box with its check expression.
				session.Select(session.ServerName, "Shop", "User Tables", "dbo.Child", "Constraints", "CK_Child_Qty");
				Assert.Equal("([Qty] < 100)", session.Text.Text);
			}
		}

		[Fact]
		public void ColumnNodeDescribesTheColumn()
		{
			using (Session session = new Session())
			{
				session.Select(session.ServerName, "Shop", "User Tables", "dbo.Parent", "Columns", "Id");
				// The layout is: name, then type[length] and Primary Key, a blank line, the null
				// rule, and the identity seed and increment. Lines are joined with \r\n.
				Assert.Equal("Id int[4] Primary Key\r\n\r\nDoes not allow Nulls\r\nIdentity(Seed=10, Increment=5)", session.Text.Text);
				session.Select(session.ServerName, "Shop", "User Tables", "dbo.Parent", "Columns", "Label");
				Assert.Equal("Label nvarchar[20]\r\nDefault: 'none'\r\nAllows Nulls\r\n", session.Text.Text);
				session.Select(session.ServerName, "Shop", "User Tables", "dbo.Parent", "Columns", "Tag");
				Assert.EndsWith("Row GUID Column", session.Text.Text);
				session.Select(session.ServerName, "Shop", "User Tables", "dbo.Child", "Columns", "ParentId");
				// A foreign-key column names the referenced table and column right after its type.
				Assert.StartsWith("ParentId int[4] References Parent(Id)", session.Text.Text);
				// Select left ParentId selected, so this checks that the column node has no
				// children.
				Assert.Empty(Session.Names(session.Tree.SelectedNode));
				TreeNode bound = session.Select(session.ServerName, "Shop", "User Tables", "dbo.Child", "Columns", "Qty");
				// A column bound to a rule gets a Rules child listing that rule.
				Assert.Equal(new[] { "dbo.QtyRule" }, Session.Names(Session.Child(bound, "Rules")));
			}
		}

		[Theory]
		[InlineData("Stored Procedures", "dbo.ListParents", "CREATE PROCEDURE ListParents AS SELECT * FROM Parent")]
		[InlineData("Views", "dbo.ParentView", "CREATE VIEW ParentView AS SELECT Id, Label FROM Parent")]
		[InlineData("Rules", "dbo.QtyRule", "CREATE RULE QtyRule AS @q > 0")]
		[InlineData("Scalar Functions", "dbo.Twice", "CREATE FUNCTION Twice (@n int) RETURNS int AS BEGIN RETURN @n * 2 END")]
		[InlineData("Table Functions", "dbo.Kids", "CREATE FUNCTION Kids () RETURNS @t TABLE (Id int) AS BEGIN RETURN END")]
		public void SourceTextIsShown(string group, string name, string text)
		{
			using (Session session = new Session())
			{
				TreeNode node = session.Select(session.ServerName, "Shop", group, name);
				Assert.Equal(text, session.Text.Text);
				// A view node lists its columns as its children.
				if (group == "Views") Assert.Equal(new[] { "Id", "Label" }, Session.Names(node));
			}
		}

		[Fact]
		public void TriggerTextIsShown()
		{
			using (Session session = new Session())
			{
				session.Select(session.ServerName, "Shop", "User Tables", "dbo.Child", "Triggers", "Child_Insert");
				Assert.Equal("CREATE TRIGGER Child_Insert ON Child FOR INSERT AS RETURN", session.Text.Text);
			}
		}

		[Fact]
		public void UserNodeShowsLoginAndGrantedAndDeniedPermissions()
		{
			using (Session session = new Session())
			{
				TreeNode user = session.Select(session.ServerName, "Shop", "Users", "maxuser");
				Assert.StartsWith("Login: max\r\nCreation Date: ", session.Text.Text);
				user = session.Select(session.ServerName, "Shop", "Users", "lee");
				TreeNode parent = Session.Child(Session.Child(user, "Permissions"), "Parent");
				Assert.Equal(new[] { "Select", "Delete" }, Session.Names(parent));
				// Image 32 is expected for the granted permission and 33 for the denied one.
				Assert.Equal(new[] { 32, 33 }, parent.Nodes.Cast<TreeNode>().Select(n => n.ImageIndex).ToArray());
				session.Select(session.ServerName, "Shop", "User Tables", "dbo.Parent", "Permissions", "lee");
				Assert.Equal("Can Select\r\nCannot Delete\r\n", session.Text.Text);
			}
		}

		[Fact]
		public void RoleNodeListsItsMembers()
		{
			using (Session session = new Session())
			{
				TreeNode role = session.Select(session.ServerName, "Shop", "Roles", "staff");
				Assert.Equal(new[] { "lee", "maxuser" }, Session.Names(role));
			}
		}

		[Fact]
		public void RefreshReloadsWithoutDuplicates()
		{
			using (Session session = new Session())
			{
				TreeNode database = session.Select(session.ServerName, "Shop");
				// Adds a procedure straight through the engine, behind the form's back, so only a
				// refresh can show it. last_insert_rowid() links the syscomments row to the
				// sysobjects row inserted just before it.
				session.Scalar("Shop", "insert into sysobjects (name, type) values ('NewProc', 'P'); insert into syscomments (id, text) values (last_insert_rowid(), 'CREATE PROCEDURE NewProc AS RETURN')");
				session.Invoke("DoRefresh");
				// A refresh that appended to the tree instead of reloading it would give a second
				// User Tables group.
				Assert.Equal(1, Session.Names(database).Count(n => n == "User Tables"));
				Assert.Equal(new[] { "dbo.AllChildren", "dbo.ListParents", "dbo.NewProc" }, Session.Names(Session.Child(database, "Stored Procedures")));
			}
		}

		[Fact]
		public void CopyTextIsOfferedForTheShownTextAndCopiesIt()
		{
			using (Session session = new Session())
			{
				MenuItem copyText = session.Get<MenuItem>("copyStoredProcedureToClipboardMainMenuItem");
				// A table is selected first so that the item's visibility can be seen to follow
				// the selected node.
				session.Select(session.ServerName, "Shop", "User Tables", "dbo.Child");
				session.Select(session.ServerName, "Shop", "Stored Procedures", "dbo.AllChildren");
				Assert.True(copyText.Visible);
				copyText.PerformClick();
				Assert.Equal("CREATE PROCEDURE AllChildren AS SELECT * FROM Child", Clipboard.GetText());
				session.Select(session.ServerName, "Shop", "User Tables", "dbo.Child");
				Assert.False(copyText.Visible);
				session.Select(session.ServerName, "Shop", "User Tables", "dbo.Parent", "Columns", "Label");
				// The item also copies a column's description, which is plain text and not source.
				copyText.PerformClick();
				Assert.Equal(session.Text.Text, Clipboard.GetText());
				// Copying must leave the main window open.
				Assert.True(session.Form.Visible);
			}
		}
	}
}
