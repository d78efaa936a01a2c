/*
 * These tests drive the add, edit and delete server commands through their dialogs, then check the
 * server list under the tree's first root node and the values saved under Session.Key in the
 * current user's registry. Each test opens a Session and invokes a command by name; Dialogs.Answer
 * runs it, answering each form or message box it opens with the callbacks given. Calling
 * session.Start again shows what is read back from the registry.
 */
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace SQLServerCommander.Tests
{
	public class ServerTests
	{
		/// <summary>Fills AddEditSQLServerForm as a user types into it and presses its button.</summary>
		static System.Action<Form> Fill(string name, string login, string password, string retype)
		{
			return form =>
			{
				Dialogs.Control<TextBox>(form, "serverNameTextBox").Text = name;
				Dialogs.Control<TextBox>(form, "loginTextBox").Text = login;
				Dialogs.Control<TextBox>(form, "passwordTextBox").Text = password;
				Dialogs.Control<TextBox>(form, "retypePasswordTextBox").Text = retype;
				Dialogs.Later(form, () =>
				{
					Dialogs.Control<Button>(form, "saveButton").PerformClick();
					form.Close();
				});
			};
		}

		[Fact]
		public void AddedServerIsListedSavedAndBackAfterRestart()
		{
			// With false, the session starts with no server listed, so the added one is the only
			// node.
			using (Session session = new Session(false))
			{
				Dialogs.Answer(() => session.Invoke("AddNewSQLServer"), Fill(session.ServerName, "tester", "secret", "secret"));
				Assert.Equal(new[] { session.ServerName }, Session.Names(session.Tree.Nodes[0]));
				// The registry subkey is named after the server; Login is kept as text, while
				// Password is read back as a byte array, not as the typed text.
				RegistryKey saved = Registry.CurrentUser.OpenSubKey(Session.Key).OpenSubKey(session.ServerName);
				Assert.Equal("tester", saved.GetValue("Login"));
				Assert.IsType<byte[]>(saved.GetValue("Password"));
				// Restarting reads the server back from the registry; selecting it connects with
				// the saved login and lists the databases.
				session.Start();
				session.Select(session.ServerName);
				Assert.Equal(new[] { "Shop", "master" }, Session.Names(session.Tree.SelectedNode));
			}
		}

		[Theory]
		[InlineData(true, "tester", "secret", "secret", "This server already exists.  Please enter another server name.")]
		[InlineData(false, "", "secret", "secret", "Please enter a login or check windows security.")]
		[InlineData(false, "tester", "secret", "other", "The passwords do not match.")]
		public void AddServerRefusesBadEntries(bool sameName, string login, string password, string retype, string message)
		{
			// With sameName true, the session already lists its server, so adding that name again
			// is refused; the other cases use a new name, "other".
			using (Session session = new Session(sameName))
			{
				string name = sameName ? session.ServerName : "other";
				// texts collects the text of each shown dialog; the refusal answered by Dialogs.Ok
				// is the second entry.
				var texts = Dialogs.Answer(() => session.Invoke("AddNewSQLServer"), Fill(name, login, password, retype), Dialogs.Ok);
				Assert.Equal(message, texts[1]);
			}
		}

		[Fact]
		public void EditedServerShowsItsLoginAndIsSavedUnderItsNewName()
		{
			using (Session session = new Session())
			{
				// Swapping the address for localhost renames the entry while it still reaches the
				// same server.
				string newName = session.ServerName.Replace("127.0.0.1", "localhost");
				string shownLogin = null;
				session.Select(session.ServerName);
				Dialogs.Answer(() => session.Invoke("EditSQLServerProperties"), form =>
				{
					// The login is read before Fill overwrites it, so the assertion sees what the
					// form loaded from the saved entry.
					shownLogin = Dialogs.Control<TextBox>(form, "loginTextBox").Text;
					Fill(newName, shownLogin, "secret", "secret")(form);
				});
				Assert.Equal("tester", shownLogin);
				Assert.Equal(newName, session.Tree.SelectedNode.Text);
				RegistryKey key = Registry.CurrentUser.OpenSubKey(Session.Key);
				// Renaming removes the old subkey and writes the login and password under the new
				// name.
				Assert.Null(key.OpenSubKey(session.ServerName));
				Assert.Equal("tester", key.OpenSubKey(newName).GetValue("Login"));
				Assert.IsType<byte[]>(key.OpenSubKey(newName).GetValue("Password"));
			}
		}

		[Fact]
		public void RemovedServerLeavesTreeAndRegistry()
		{
			using (Session session = new Session())
			{
				session.Select(session.ServerName);
				Dialogs.Answer(() => session.Invoke("DeleteObject"), Dialogs.Yes);
				Assert.Empty(Session.Names(session.Tree.Nodes[0]));
				Assert.Null(Registry.CurrentUser.OpenSubKey(Session.Key).OpenSubKey(session.ServerName));
				// A named instance saved below the server's key stays when the server is removed.
				session.Start();
				Dialogs.Answer(() => session.Invoke("AddNewSQLServer"), Fill(session.ServerName, "tester", "secret", "secret"));
				// The backslash makes CreateSubKey build inst as a key nested below the server's
				// key.
				Registry.CurrentUser.CreateSubKey(Session.Key).CreateSubKey(session.ServerName + "\\inst").SetValue("SSPI", "True");
				session.Select(session.ServerName);
				Dialogs.Answer(() => session.Invoke("DeleteObject"), Dialogs.Yes);
				session.Start();
				Assert.Equal(new[] { session.ServerName + "\\inst" }, Session.Names(session.Tree.Nodes[0]));
			}
		}
	}
}
