/*
 * Deletes objects through the main window's private DeleteObject, answering Yes to its
 * confirmation through Dialogs.Answer. Each test then checks two things: the node has left its
 * parent in the tree, and the object is gone from the server's system tables, read through a
 * separate engine.
 */
using Xunit;

namespace SQLServerCommander.Tests
{
	public class DeleteTests
	{
		[Theory]
		[InlineData("User Tables", "dbo.Child", "Child", "U")]
		[InlineData("Stored Procedures", "dbo.ListParents", "ListParents", "P")]
		[InlineData("Extended Stored Procedures", "dbo.xp_one", "xp_one", "X")]
		[InlineData("Views", "dbo.ParentView", "ParentView", "V")]
		[InlineData("Users", "maxuser", "maxuser", "user")]
		[InlineData("User Tables/dbo.Child/Triggers", "Child_Insert", "Child_Insert", "TR")]
		[InlineData("User Tables/dbo.Child/Indexes", "IX_Child_Parent", "IX_Child_Parent", "index")]
		public void DeletedObjectLeavesTreeAndServer(string group, string node, string name, string type)
		{
			using (Session session = new Session())
			{
				// A group may hold a deeper path such as User Tables/dbo.Child/Triggers, so the
				// whole path is joined and then split on '/'. That case gives six parts, from the
				// server name down to Child_Insert.
				string[] path = (session.ServerName + "/Shop/" + group + "/" + node).Split('/');
				// The parent is taken before the delete, since the deleted node leaves the tree.
				System.Windows.Forms.TreeNode parent = session.Select(path).Parent;
				Dialogs.Answer(() => session.Invoke("DeleteObject"), Dialogs.Yes);
				Assert.DoesNotContain(node, Session.Names(parent));
				// Users are counted in sysusers and indexes in sysindexes. Every other object is
				// counted in sysobjects by name and by the type code passed in.
				string count = type == "user" ? "select count(*) from sysusers where name = '" + name + "'"
					: type == "index" ? "select count(*) from sysindexes where name = '" + name + "'"
					: "select count(*) from sysobjects where name = '" + name + "' and type = '" + type + "'";
				Assert.Equal(0L, session.Scalar("Shop", count));
			}
		}

		[Fact]
		public void DeletingARuleUnbindsItFirst()
		{
			using (Session session = new Session())
			{
				// Dropping the bound rule directly through the engine must fail, which proves that
				// the window's delete has to unbind it first.
				using (SqlServerStandIn.Engine engine = new SqlServerStandIn.Engine(session.Server, "Shop"))
				{
					Assert.Throws<SqlServerStandIn.StandInException>(() => engine.Execute("drop rule QtyRule", new System.Collections.Generic.Dictionary<string, object>()));
				}
				System.Windows.Forms.TreeNode rules = session.Select(session.ServerName, "Shop", "Rules", "dbo.QtyRule").Parent;
				Dialogs.Answer(() => session.Invoke("DeleteObject"), Dialogs.Yes);
				Assert.Empty(Session.Names(rules));
				Assert.Equal(0L, session.Scalar("Shop", "select count(*) from sysobjects where name = 'QtyRule'"));
			}
		}

		[Fact]
		public void DeletedDatabaseIsGone()
		{
			using (Session session = new Session())
			{
				session.Select(session.ServerName, "Shop");
				Dialogs.Answer(() => session.Invoke("DeleteObject"), Dialogs.Yes);
				// Tree.Nodes[0].Nodes[0] is the server node under the root, so master should be
				// its only database left.
				Assert.Equal(new[] { "master" }, Session.Names(session.Tree.Nodes[0].Nodes[0]));
				Assert.Equal(0L, session.Scalar("master", "select count(*) from sysdatabases where name = 'Shop'"));
			}
		}
	}
}
