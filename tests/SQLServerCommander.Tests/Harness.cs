using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using SqlServerStandIn;
using SQLSeverConsole;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SQLServerCommander.Tests
{
	/// <summary>The stand-in started on a free port with the tests' seed, a saved server entry
	/// for it, and the main window as the program starts it. Dispose puts the registry back.</summary>
	public sealed class Session : IDisposable
	{
		public const string Key = "SQL Server Commander";
		public readonly StandInServer Server;
		public readonly string ServerName;
		public MainForm Form;
		readonly string data = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid());
		readonly bool hadKey = Registry.CurrentUser.OpenSubKey(Key) != null;
		readonly string[] savedServers = Registry.CurrentUser.CreateSubKey(Key).GetSubKeyNames();

		public Session(bool saveServer = true)
		{
			Server = new StandInServer(data, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "testseed"));
			ServerName = "127.0.0.1," + Server.Start(0);
			if (saveServer)
			{
				RegistryKey server = Registry.CurrentUser.CreateSubKey(Key).CreateSubKey(ServerName);
				server.SetValue("SSPI", "False");
				server.SetValue("Login", "tester");
				server.SetValue("Password", "secret");
				server.Close();
			}
			Start();
		}

		public void Start()
		{
			if (Form != null) Form.Dispose();
			Form = new MainForm();
			Form.Show();
		}

		public TreeView Tree { get { return Get<TreeView>("mainTreeView"); } }
		public TextBox Text { get { return Get<TextBox>("mainTextBox"); } }

		public T Get<T>(string field)
		{
			return (T)typeof(MainForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
		}

		public void Invoke(string method, params object[] arguments)
		{
			Dialogs.Call(Form, method, arguments);
		}

		/// <summary>Selects each node of the path in turn, from under "SQL Servers", as a user
		/// clicks down the tree.</summary>
		public TreeNode Select(params string[] path)
		{
			TreeNode node = Tree.Nodes[0];
			foreach (string text in path)
			{
				node = Child(node, text);
				Tree.SelectedNode = node;
			}
			return node;
		}

		public static TreeNode Child(TreeNode node, string text)
		{
			TreeNode child = node.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == text);
			if (child == null) throw new InvalidOperationException("No node '" + text + "' under '" + node.Text + "': " + string.Join(", ", Names(node)));
			return child;
		}

		public static string[] Names(TreeNode node)
		{
			return node.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
		}

		public long Scalar(string database, string sql)
		{
			using (Engine engine = new Engine(Server, database))
			{
				return Convert.ToInt64(engine.Scalar(sql));
			}
		}

		public void Dispose()
		{
			Form.Dispose();
			Server.Stop();
			RegistryKey key = Registry.CurrentUser.CreateSubKey(Key);
			foreach (string name in key.GetSubKeyNames().Except(savedServers))
			{
				// Mono writes a changed key out later; written now, it cannot come back after the delete.
				key.OpenSubKey(name).Flush();
				key.DeleteSubKeyTree(name);
			}
			if (!hadKey) Registry.CurrentUser.DeleteSubKeyTree(Key);
			Directory.Delete(data, true);
		}
	}

	/// <summary>Answers the modal windows (dialogs and message boxes) that an action opens, in
	/// order, from a timer on the same thread, and keeps their texts.</summary>
	public static class Dialogs
	{
		public static List<string> Answer(Action action, params Action<Form>[] answers)
		{
			List<string> texts = new List<string>();
			HashSet<Form> known = new HashSet<Form>(Application.OpenForms.Cast<Form>());
			Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !known.Contains(f) && f.Visible);
				if (form == null) return;
				known.Add(form);
				FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
				texts.Add(message != null ? (string)message.GetValue(form) : form.Text);
				if (queue.Count > 0) queue.Dequeue()(form);
				else form.Close();
			};
			timer.Start();
			try
			{
				action();
			}
			finally
			{
				timer.Stop();
			}
			return texts;
		}

		public static void Yes(Form form) { form.DialogResult = DialogResult.Yes; }
		public static void No(Form form) { form.DialogResult = DialogResult.No; }
		public static void Ok(Form form) { form.Close(); }

		public static object Call(object target, string method, params object[] arguments)
		{
			return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, arguments);
		}

		/// <summary>Runs work once the answering timer has returned, so that the message boxes
		/// it opens are answered in their turn.</summary>
		public static void Later(Form form, Action work)
		{
			form.BeginInvoke((MethodInvoker)delegate { work(); });
		}

		public static T Control<T>(Form form, string field)
		{
			return (T)form.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}
	}
}
