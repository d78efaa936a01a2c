/*
 * Tests the Change Owner dialog and the Execute SQL window. Both open modally, so each test passes
 * answer callbacks to Dialogs.Answer, which set controls and press buttons inside the open window.
 * Results are checked against the server through Session.Scalar and against the texts of the
 * windows and message boxes that Answer collects in the order they appear.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Xunit;

namespace SQLServerCommander.Tests
{
	public class OwnerAndSqlTests
	{
		/// <summary>
		/// Selects the owner whose text matches, then defers the button click through
		/// Dialogs.Later. Any message box the click opens can then be answered by the timer in its
		/// turn. If the click did not set a DialogResult, as when the choice is refused, the dialog
		/// is closed here.
		/// </summary>
		static Action<Form> ChooseOwner(string owner)
		{
			return form =>
			{
				ComboBox owners = Dialogs.Control<ComboBox>(form, "databaseRolesAndUsersComboBox");
				foreach (object item in owners.Items)
				{
					if (item.ToString() == owner) owners.SelectedItem = item;
				}
				Dialogs.Later(form, () =>
				{
					Dialogs.Control<Button>(form, "changeOwnerButton").PerformClick();
					if (form.DialogResult == DialogResult.None) form.Close();
				});
			};
		}

		[Fact]
		public void ChangedOwnerIsSetAndShownUnderTheDatabase()
		{
			using (Session session = new Session())
			{
				session.Select(session.ServerName, "Shop", "User Tables", "dbo.Parent");
				Dialogs.Answer(() => session.Get<MenuItem>("changeObjectOwnerMainMenuItem").PerformClick(), ChooseOwner("lee"));
				// In the seed, the user lee is expected to have uid 5.
				Assert.Equal(5L, session.Scalar("Shop", "select uid from sysobjects where name = 'Parent'"));
				TreeNode database = session.Select(session.ServerName, "Shop");
				Assert.Equal(new[] { "dbo.Child", "lee.Parent" }, Session.Names(Session.Child(database, "User Tables")));
				// Ten groups means that reloading the database node did not duplicate them.
				Assert.Equal(10, database.Nodes.Count);
			}
		}

		[Fact]
		public void CurrentOwnerIsRefused()
		{
			using (Session session = new Session())
			{
				session.Select(session.ServerName, "Shop", "Stored Procedures", "dbo.ListParents");
				// texts[0] is the owner dialog's title and texts[1] is the message box that
				// Dialogs.Ok closes.
				List<string> texts = Dialogs.Answer(() => session.Invoke("changeObjectOwnerContextMenuItem_Click", null, EventArgs.Empty), ChooseOwner("dbo"), Dialogs.Ok);
				Assert.Equal("Please select a new role or user.", texts[1]);
				Assert.Equal(1L, session.Scalar("Shop", "select uid from sysobjects where name = 'ListParents'"));
			}
		}

		/// <summary>Types each statement into the Execute SQL window and presses Execute; keeps
		/// the grid's table after each and the texts of the message boxes.</summary>
		static List<string> ExecuteSql(Session session, List<DataGrid> grids, params string[] statements)
		{
			session.Select(session.ServerName, "Shop");
			return Dialogs.Answer(() => session.Get<MenuItem>("executeSQLMainMenuItem").PerformClick(), form => Dialogs.Later(form, () =>
			{
				foreach (string statement in statements)
				{
					Dialogs.Control<TextBox>(form, "sqlTextBox").Text = statement;
					Dialogs.Control<Button>(form, "executeButton").PerformClick();
					DataGrid grid = Dialogs.Control<DataGrid>(form, "resultDataGrid");
					// The window keeps one grid for every statement, so its table and caption are
					// copied into a fresh grid before the next statement replaces them.
					grids.Add(new DataGrid { DataSource = grid.DataSource, CaptionText = grid.CaptionText });
				}
				form.Close();
			}), Dialogs.Ok, Dialogs.Ok);
		}

		[Fact]
		public void ExecuteSqlShowsRowsCountsAndErrors()
		{
			using (Session session = new Session())
			{
				List<DataGrid> grids = new List<DataGrid>();
				// The last statement is only a space, which the window refuses with a prompt
				// instead of sending it to the server.
				List<string> texts = ExecuteSql(session, grids, "insert into Child (RowNo, ParentId, Qty) values (1, 10, 3)", "select RowNo, Qty from Child", "select * from Missing", " ");
				Assert.Equal("1 row(s) affected", grids[0].CaptionText);
				DataTable rows = (DataTable)grids[1].DataSource;
				Assert.Equal(1, rows.Rows.Count);
				Assert.Equal(3, Convert.ToInt32(rows.Rows[0]["Qty"]));
				Assert.Contains("no such table: Missing", texts[1]);
				Assert.Equal("Please enter the SQL to execute.", texts[2]);
			}
		}
	}
}
