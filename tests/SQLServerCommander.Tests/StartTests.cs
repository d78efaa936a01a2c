/*
 * These tests cover the main window at start: the servers read from the registry, the databases
 * shown in the tree and grid when a server is selected, and how a failed login is reported.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SQLServerCommander.Tests
{
	public class StartTests
	{
		[Fact]
		public void SavedServerIsListedAtStart()
		{
			using (Session session = new Session())
			{
				Assert.Contains(session.ServerName, Session.Names(session.Tree.Nodes[0]));
				// A named instance saved alone leaves its server's key without values.
				Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Session.Key).CreateSubKey("localhost\\inst").SetValue("SSPI", "True");
				session.Start();
				// The names are sorted before comparing, so listing order does not matter.
				Assert.Equal(new[] { session.ServerName, "localhost\\inst" }, Session.Names(session.Tree.Nodes[0]).OrderBy(n => n).ToArray());
			}
		}

		[Fact]
		public void SelectingTheServerListsItsDatabases()
		{
			using (Session session = new Session())
			{
				session.Select(session.ServerName);
				Assert.Equal(new[] { "Shop", "master" }, Session.Names(session.Tree.SelectedNode));
				System.Data.DataTable grid = (System.Data.DataTable)session.Get<System.Windows.Forms.DataGrid>("mainDataGrid1").DataSource;
				Assert.Equal(new[] { "Shop", "master" }, grid.Rows.Cast<System.Data.DataRow>().Select(r => r["Name"]).ToArray());
			}
		}

		[Fact]
		public void WrongPasswordShowsTheLoginFailure()
		{
			using (Session session = new Session())
			{
				// Storing a string in place of the saved byte array makes the login fail.
				Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Session.Key, true).OpenSubKey(session.ServerName, true).SetValue("Password", "wrong");
				session.Start();
				var texts = Dialogs.Answer(() => session.Select(session.ServerName), Dialogs.Ok);
				Assert.StartsWith("Login failed for user 'tester'.", texts[0]);
				Assert.Empty(Session.Names(session.Tree.SelectedNode));
				// After the failure, no databases are listed and the edit menu item stays visible.
				Assert.True(session.Get<MenuItem>("editSQLServerPropertiesMainMenuItem").Visible);
			}
		}
	}
}
