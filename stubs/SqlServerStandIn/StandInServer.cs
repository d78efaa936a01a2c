// Stand-in for Microsoft SQL Server 2000, for running SQL Server Commander where no SQL Server
// can be had. It listens on 127.0.0.1 only, keeps one SQLite database per SQL Server database
// (made fresh at start from the seed scripts <name>.sql), and answers what the program sends.
// Usage: mono SqlServerStandIn.exe [port] [data folder] [seed folder]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
	public class StandInServer
	{
		public readonly string DataFolder;
		/// <summary>How many client connections have been accepted so far.</summary>
		public int Connections;
		TcpListener listener;

		public StandInServer(string dataFolder, string seedFolder)
		{
			DataFolder = dataFolder;
			Directory.CreateDirectory(dataFolder);
			string[] seeds = Directory.GetFiles(seedFolder, "*.sql");
			Array.Sort(seeds, (a, b) => (Path.GetFileNameWithoutExtension(a) == "master" ? 0 : 1).CompareTo(Path.GetFileNameWithoutExtension(b) == "master" ? 0 : 1));
			foreach (string seed in seeds)
			{
				string name = Path.GetFileNameWithoutExtension(seed);
				File.Delete(FileOf(name));
				using (SqliteConnection connection = Engine.Connect(FileOf(name)))
				{
					new SqliteCommand(Engine.CatalogSql + (name == "master" ? Engine.MasterSql : ""), connection).ExecuteNonQuery();
				}
				using (SqliteConnection connection = Engine.Connect(FileOf("master")))
				{
					SqliteCommand command = new SqliteCommand("insert into sysdatabases (name) values (@name)", connection);
					command.Parameters.AddWithValue("@name", name);
					command.ExecuteNonQuery();
				}
				using (Engine engine = new Engine(this, name))
				{
					foreach (string batch in System.Text.RegularExpressions.Regex.Split(File.ReadAllText(seed), @"^\s*GO\s*$", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase))
					{
						if (batch.Trim().Length > 0) engine.Execute(batch, new System.Collections.Generic.Dictionary<string, object>());
					}
				}
			}
		}

		public string FileOf(string database)
		{
			return Path.Combine(DataFolder, database + ".db");
		}

		/// <summary>Checks a SQL login against master's syslogins and opens its database.</summary>
		public Engine Open(string login, string password, string database)
		{
			// Open checks only that the login and password match a syslogins row and that the
			// database exists; unlike SQL Server, it does not require the login to have a user in
			// that database.
			using (Engine master = new Engine(this, "master"))
			{
				if (master.Scalar("select count(*) from syslogins where name=@0 and password=@1", login, password).ToString() != "1")
					throw new StandInException(18456, "Login failed for user '" + login + "'.");
				if (master.Scalar("select count(*) from sysdatabases where name=@0", database).ToString() == "0")
					throw new StandInException(4060, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
			}
			return new Engine(this, database);
		}

		public int Start(int port)
		{
			// Listens on the loopback address only, while SQL Server accepts connections on its
			// configured network addresses.
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Thread accepting = new Thread(() =>
			{
				try
				{
					while (true)
					{
						TcpClient client = listener.AcceptTcpClient();
						client.NoDelay = true;
						Interlocked.Increment(ref Connections);
						Thread session = new Thread(() => new TdsSession(client.GetStream(), this).Run());
						session.IsBackground = true;
						session.Start();
					}
				}
				catch (SocketException) { }
				catch (ObjectDisposedException) { }
			});
			accepting.IsBackground = true;
			accepting.Start();
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		public void Stop()
		{
			listener.Stop();
		}

		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
			string data = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "SqlServerStandIn");
			string seed = args.Length > 2 ? args[2] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed");
			StandInServer server = new StandInServer(data, seed);
			Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + server.Start(port));
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
