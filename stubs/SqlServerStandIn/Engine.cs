// Stand-in for Microsoft SQL Server 2000: the SQL side. Catalog queries run on SQLite against
// system tables kept under their SQL Server 2000 names; the T-SQL functions and procedures the
// program uses, its DROP statements and its CREATE TABLE script are carried out here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
	public class Engine : IDisposable
	{
		public const string CatalogSql = @"
create table sysobjects (id integer primary key, name nvarchar(128), uid int default 1, type nvarchar(2), crdate datetime default current_timestamp, parent_obj int default 0);
create table syscolumns (id int, colid smallint, name nvarchar(128), xtype tinyint, length smallint, isnullable int default 1, isidentity int default 0, ident_seed int, ident_incr int, isrowguid int default 0, cdefault int default 0, domain int default 0);
create table systypes (name nvarchar(128), xtype tinyint, length smallint, domain int default 0);
create table syscomments (id int, colid smallint default 1, text nvarchar(4000));
create table sysusers (uid smallint, name nvarchar(128), sid int, gid smallint default 0, islogin int default 1, issqlrole int default 0, isapprole int default 0, createdate datetime default current_timestamp, updatedate datetime default current_timestamp);
create table sysmembers (memberuid smallint, groupuid smallint);
create table sysprotects (id int, uid smallint, action tinyint, protecttype tinyint);
create table sysconstraints (constid int, id int, colid smallint default 0, status int);
create table sysforeignkeys (constid int, fkeyid int, fkey smallint, rkeyid int, rkey smallint);
create table sysindexes (id int, indid smallint, name nvarchar(128));
create table sysindexkeys (id int, indid smallint, colid smallint, keyno smallint);
insert into sysobjects (name, type) select name, 'S' from sqlite_master where type = 'table' order by rowid;
insert into systypes (name, xtype, length) values ('bigint', 127, 8), ('binary', 173, 8000), ('bit', 104, 1), ('char', 175, 8000), ('datetime', 61, 8), ('decimal', 106, 17), ('float', 62, 8), ('image', 34, 16), ('int', 56, 4), ('money', 60, 8), ('nchar', 239, 8000), ('ntext', 99, 16), ('numeric', 108, 17), ('nvarchar', 231, 8000), ('real', 59, 4), ('smalldatetime', 58, 4), ('smallint', 52, 2), ('smallmoney', 122, 4), ('sql_variant', 98, 8016), ('sysname', 231, 256), ('text', 35, 16), ('timestamp', 189, 8), ('tinyint', 48, 1), ('uniqueidentifier', 36, 16), ('varbinary', 165, 8000), ('varchar', 167, 8000);
insert into sysusers (uid, name, sid, islogin, issqlrole) values (0, 'public', null, 0, 1), (1, 'dbo', 1, 1, 0);
";
		public const string MasterSql = @"
create table sysdatabases (name nvarchar(128), crdate datetime default current_timestamp);
create table syslogins (sid int, name nvarchar(128), password nvarchar(128));
insert into sysobjects (name, type) values ('sysdatabases', 'S'), ('syslogins', 'S');
";
		[ThreadStatic] static Engine current;
		readonly StandInServer server;
		readonly string database;
		readonly SqliteConnection connection;

		static Engine()
		{
			foreach (Type function in typeof(Engine).GetNestedTypes(System.Reflection.BindingFlags.NonPublic))
			{
				if (function.IsSubclassOf(typeof(SqliteFunction))) SqliteFunction.RegisterFunction(function);
			}
		}

		public Engine(StandInServer server, string database)
		{
			this.server = server;
			this.database = database;
			connection = Connect(server.FileOf(database));
			if (database != "master") Scalar("attach database @0 as master", server.FileOf("master"));
		}

		public static SqliteConnection Connect(string file)
		{
			SqliteConnection connection = new SqliteConnection("Data Source=" + file);
			connection.Open();
			return connection;
		}

		public void Dispose()
		{
			connection.Close();
		}

		public object Scalar(string sql, params object[] values)
		{
			return Command(sql, values).ExecuteScalar();
		}

		/// <summary>A command on this database whose values are the parameters @0, @1 and so on.</summary>
		SqliteCommand Command(string sql, object[] values)
		{
			current = this;
			SqliteCommand command = new SqliteCommand(sql, connection);
			for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@" + i, values[i]);
			return command;
		}

		/// <summary>Runs one batch: a procedure, a DROP, a CREATE TABLE, or anything else on SQLite.</summary>
		public List<Result> Execute(string sql, Dictionary<string, object> values)
		{
			current = this;
			Match m = Regex.Match(sql, @"^\s*(?:exec(?:ute)?\s+)?((?:sp|xp)_\w+)\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (m.Success)
			{
				List<object> arguments = new List<object>();
				foreach (string argument in SplitTopLevel(m.Groups[2].Value))
				{
					string a = Regex.Replace(argument.Trim(), @"^@\w+\s*=\s*", "");
					if (a.StartsWith("@")) arguments.Add(values[a]);
					else if (a.Length > 0) arguments.Add(Regex.Replace(a, @"^N?'(.*)'$", "$1", RegexOptions.Singleline).Replace("''", "'"));
				}
				return Call(m.Groups[1].Value, arguments);
			}
			m = Regex.Match(sql, @"^\s*drop\s+(database|table|procedure|proc|view|index|rule|trigger)\s+(.+?)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (m.Success) return Drop(m.Groups[1].Value.ToLower(), NameParts(m.Groups[2].Value));
			m = Regex.Match(sql, @"^\s*create\s+table\s+(.+?)\s*\((.*)\)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (m.Success) return CreateTable(NameParts(m.Groups[1].Value), m.Groups[2].Value);

			sql = Regex.Replace(sql, @"\bmaster\.dbo\.", database == "master" ? "" : "master.", RegexOptions.IgnoreCase);
			sql = Regex.Replace(sql, @"\(\s*select\s+top\s+1\s+", "(select ", RegexOptions.IgnoreCase);
			SqliteCommand command = new SqliteCommand(sql, connection);
			foreach (KeyValuePair<string, object> value in values) command.Parameters.AddWithValue(value.Key, value.Value);
			List<Result> results = new List<Result>();
			using (SqliteDataReader reader = command.ExecuteReader())
			{
				do
				{
					if (reader.FieldCount == 0) continue;
					Result result = new Result { Names = new string[reader.FieldCount] };
					for (int i = 0; i < reader.FieldCount; i++) result.Names[i] = reader.GetName(i);
					while (reader.Read())
					{
						object[] row = new object[reader.FieldCount];
						reader.GetValues(row);
						result.Rows.Add(row);
					}
					results.Add(result);
				} while (reader.NextResult());
				if (results.Count == 0) results.Add(new Result { Affected = reader.RecordsAffected });
			}
			return results;
		}

		/// <summary>The procedures the program calls, by name, with their arguments in order.</summary>
		public List<Result> Call(string procedure, List<object> arguments)
		{
			current = this;
			switch (procedure.ToLower())
			{
				case "xp_msver":
				{
					// Only four fixed rows are returned, with version 8.00.2039 and the host's
					// platform, while SQL Server's xp_msver lists many more attributes of the
					// running server.
					Result result = new Result { Names = new[] { "Index", "Name", "Internal_Value", "Character_Value" } };
					result.Rows.Add(new object[] { 1, "ProductName", null, "Microsoft SQL Server" });
					result.Rows.Add(new object[] { 2, "ProductVersion", 8 << 16, "8.00.2039" });
					result.Rows.Add(new object[] { 4, "Platform", null, Environment.OSVersion.Platform.ToString() });
					result.Rows.Add(new object[] { 16, "ProcessorCount", Environment.ProcessorCount, Environment.ProcessorCount.ToString() });
					return new List<Result> { result };
				}
				case "sp_mstablekeys":
					return IndexRows(NameParts((string)arguments[0]), "cKeyCol");
				case "sp_mshelpindex":
					// The result has only the index name and IndCol1 to IndCol16, while SQL
					// Server's sp_MShelpindex also returns columns such as status, indid and fill
					// factor.
					return IndexRows(NameParts((string)arguments[0]), "IndCol");
				case "sp_changeobjectowner":
				{
					object owner = Scalar("select uid from sysusers where name = @0", arguments[1]);
					if (owner == null) throw new StandInException(15410, "User or role '" + arguments[1] + "' does not exist in this database.");
					object id = ObjectId(NameParts((string)arguments[0]), "type in ('U', 'V', 'P', 'X', 'FN', 'TF', 'IF')");
					Scalar("update sysobjects set uid = @0 where id = @1", owner, id);
					return new List<Result>();
				}
				case "sp_unbindrule":
				{
					string[] parts = NameParts((string)arguments[0]);
					if (parts.Length == 1) Scalar("update systypes set domain = 0 where name = @0", parts[0]);
					else Scalar("update syscolumns set domain = 0 where name = @1 and id = (select id from sysobjects where name = @0 and type = 'U')", parts[parts.Length - 2], parts[parts.Length - 1]);
					return new List<Result>();
				}
				case "sp_revokedbaccess":
				{
					// Unlike SQL Server, which refuses to remove a user who still owns objects,
					// this deletes the user with its memberships and permissions without that
					// check.
					object uid = Scalar("select uid from sysusers where name = @0 and issqlrole = 0", arguments[0]);
					if (uid == null) throw new StandInException(15008, "User '" + arguments[0] + "' does not exist in the current database.");
					Scalar("delete from sysusers where uid = @0; delete from sysmembers where memberuid = @0; delete from sysprotects where uid = @0", uid);
					return new List<Result>();
				}
			}
			throw new StandInException(2812, "Could not find stored procedure '" + procedure + "'.");
		}

		/// <summary>One row per index of the table (the primary key alone with cType 1 for
		/// sp_MSTableKeys): its name, then its key columns, null after the last one.</summary>
		List<Result> IndexRows(string[] table, string prefix)
		{
			object tableId = ObjectId(table, "type in ('U', 'S')");
			bool keys = prefix == "cKeyCol";
			Result result = new Result { Names = new string[(keys ? 2 : 1) + 16] };
			result.Names[0] = keys ? "cType" : "name";
			if (keys) result.Names[1] = "cColCount";
			for (int i = 1; i <= 16; i++) result.Names[result.Names.Length - 17 + i] = prefix + i;
			SqliteCommand command = new SqliteCommand("select i.indid, i.name from sysindexes i where i.id = @id" + (keys ? " and i.name in (select name from sysobjects where type = 'K' and parent_obj = i.id)" : "") + " order by i.indid", connection);
			command.Parameters.AddWithValue("@id", tableId);
			List<object[]> indexes = new List<object[]>();
			using (SqliteDataReader reader = command.ExecuteReader())
			{
				while (reader.Read()) indexes.Add(new object[] { reader.GetValue(0), reader.GetValue(1) });
			}
			foreach (object[] index in indexes)
			{
				SqliteCommand columns = new SqliteCommand("select c.name from sysindexkeys k inner join syscolumns c on c.id = k.id and c.colid = k.colid where k.id = @id and k.indid = @indid order by k.keyno", connection);
				columns.Parameters.AddWithValue("@id", tableId);
				columns.Parameters.AddWithValue("@indid", index[0]);
				List<object> names = new List<object>();
				using (SqliteDataReader reader = columns.ExecuteReader())
				{
					while (reader.Read()) names.Add(reader.GetString(0));
				}
				object[] row = new object[result.Names.Length];
				row[0] = keys ? (object)(byte)1 : index[1];
				if (keys) row[1] = names.Count;
				for (int i = 0; i < names.Count && i < 16; i++) row[row.Length - 16 + i] = names[i];
				result.Rows.Add(row);
			}
			return new List<Result> { result };
		}

		List<Result> Drop(string kind, string[] name)
		{
			if (kind == "database")
			{
				string file = server.FileOf(name[name.Length - 1]);
				if (Convert.ToInt32(Scalar("select count(*) from " + (database == "master" ? "" : "master.") + "sysdatabases where name = @0", name[name.Length - 1])) == 0)
					throw new StandInException(3701, "Cannot drop the database '" + name[name.Length - 1] + "', because it does not exist.");
				Scalar("delete from " + (database == "master" ? "" : "master.") + "sysdatabases where name = @0", name[name.Length - 1]);
				File.Delete(file);
				return new List<Result>();
			}
			if (kind == "index")
			{
				object tableId = ObjectId(new[] { name[name.Length - 2] }, "type = 'U'");
				object indid = Scalar("select indid from sysindexes where id = @0 and name = @1", tableId, name[name.Length - 1]);
				if (indid == null) throw new StandInException(3701, "Cannot drop the index '" + string.Join(".", name) + "', because it does not exist.");
				Scalar("delete from sysindexes where id = @0 and indid = @1; delete from sysindexkeys where id = @0 and indid = @1", tableId, indid);
				return new List<Result>();
			}
			// DROP PROCEDURE here also removes extended procedures (type X), which SQL Server
			// drops only through sp_dropextendedproc.
			string type = kind == "table" ? "'U'" : kind == "view" ? "'V'" : kind == "rule" ? "'R'" : kind == "trigger" ? "'TR'" : "'P', 'X'";
			object id = ObjectId(name, "type in (" + type + ")");
			if (kind == "table" && Convert.ToInt32(Scalar("select count(*) from sysforeignkeys where rkeyid = @0 and fkeyid <> @0", id)) > 0)
				throw new StandInException(3726, "Could not drop object '" + name[name.Length - 1] + "' because it is referenced by a FOREIGN KEY constraint.");
			if (kind == "rule" && Convert.ToInt32(Scalar("select (select count(*) from syscolumns where domain = @0) + (select count(*) from systypes where domain = @0)", id)) > 0)
				throw new StandInException(3716, "The rule '" + name[name.Length - 1] + "' cannot be dropped because it is bound to one or more column.");
			Scalar(@"create temp table dropped as select id from sysobjects where id = @0 or parent_obj = @0;
delete from syscomments where id in (select id from dropped); delete from syscolumns where id in (select id from dropped);
delete from sysconstraints where id in (select id from dropped) or constid in (select id from dropped);
delete from sysforeignkeys where fkeyid in (select id from dropped) or constid in (select id from dropped);
delete from sysindexes where id in (select id from dropped); delete from sysindexkeys where id in (select id from dropped);
delete from sysprotects where id in (select id from dropped); delete from sysobjects where id in (select id from dropped);
drop table temp.dropped;", id);
			if (kind == "table") Scalar("drop table if exists " + SqliteName(name[name.Length - 1]));
			return new List<Result>();
		}

		/// <summary>Records the table that CreateTableForm's script describes in the catalog, and
		/// makes it as a real SQLite table.</summary>
		List<Result> CreateTable(string[] name, string body)
		{
			string table = name[name.Length - 1];
			if (Scalar("select id from sysobjects where name = @0", table) != null)
				throw new StandInException(2714, "There is already an object named '" + table + "' in the database.");
			object uid = Scalar("select uid from sysusers where name = @0", name.Length > 1 ? name[name.Length - 2] : "dbo");
			long id = Convert.ToInt64(Scalar("insert into sysobjects (name, uid, type) values (@0, @1, 'U'); select last_insert_rowid()", table, uid ?? 1));
			List<string> definitions = new List<string>();
			List<string> primaryKey = new List<string>();
			string primaryKeyName = "PK_" + table;
			int colid = 0;
			foreach (string item in SplitTopLevel(body))
			{
				Match pk = Regex.Match(item, @"^\s*(?:constraint\s+(\S+)\s+)?primary\s+key\s*\((.*)\)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
				if (pk.Success)
				{
					if (pk.Groups[1].Success) primaryKeyName = LastPart(pk.Groups[1].Value);
					foreach (string key in pk.Groups[2].Value.Split(',')) primaryKey.Add(key.Trim().Trim('[', ']'));
					continue;
				}
				Match c = Regex.Match(item, @"^\s*(\[[^\]]+\]|\S+)\s+(\w+)\s*(?:\(([^)]*)\))?(.*)$", RegexOptions.Singleline);
				if (!c.Success) continue;
				string column = c.Groups[1].Value.Trim('[', ']'), typeName = c.Groups[2].Value.ToLower(), rest = c.Groups[4].Value;
				colid++;
				object[] type = Row("select xtype, length from systypes where name = @0", typeName);
				if (type == null) throw new StandInException(2715, "Column or parameter #" + colid + ": Cannot find data type " + typeName + ".");
				Match identity = Regex.Match(rest, @"\bIDENTITY\b(?:\s*\(\s*(-?\d+)\s*,\s*(-?\d+)\s*\))?", RegexOptions.IgnoreCase);
				Match defaultValue = Regex.Match(rest, @"\bDEFAULT\s+(.+?)(?=\s+(?:ROWGUIDCOL|IDENTITY|NOT\s+NULL|NULL|REFERENCES|PRIMARY)\b|\s*$)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
				Match references = Regex.Match(rest, @"\bREFERENCES\s+([^\s(]+)\s*\(([^)]+)\)", RegexOptions.IgnoreCase);
				bool notNull = Regex.IsMatch(rest, @"\bNOT\s+NULL\b|\bPRIMARY\s+KEY\b", RegexOptions.IgnoreCase);
				if (Regex.IsMatch(rest, @"\bPRIMARY\s+KEY\b", RegexOptions.IgnoreCase)) primaryKey.Add(column);
				bool hasLength = c.Groups[3].Success && Regex.IsMatch(typeName, "char|binary");
				Scalar("insert into syscolumns (id, colid, name, xtype, length, isnullable, isidentity, ident_seed, ident_incr, isrowguid) values (@0, @1, @2, @3, @4, @5, @6, @7, @8, @9)",
					id, colid, column, type[0], hasLength ? (object)int.Parse(c.Groups[3].Value) : type[1], notNull ? 0 : 1, identity.Success ? 1 : 0,
					identity.Success ? (object)(identity.Groups[1].Success ? int.Parse(identity.Groups[1].Value) : 1) : null,
					identity.Success ? (object)(identity.Groups[2].Success ? int.Parse(identity.Groups[2].Value) : 1) : null,
					Regex.IsMatch(rest, @"\bROWGUIDCOL\b", RegexOptions.IgnoreCase) ? 1 : 0);
				if (defaultValue.Success)
				{
					// Defaults here, like foreign keys below, get the fixed name DF_ or FK_ plus
					// table and column, while SQL Server gives an unnamed constraint a generated
					// name with a unique suffix.
					long defaultId = Convert.ToInt64(Scalar("insert into sysobjects (name, uid, type, parent_obj) values (@0, @1, 'D', @2); select last_insert_rowid()", "DF_" + table + "_" + column, uid ?? 1, id));
					Scalar("insert into syscomments (id, text) values (@0, @1); insert into sysconstraints (constid, id, colid, status) values (@0, @2, @3, 5); update syscolumns set cdefault = @0 where id = @2 and colid = @3", defaultId, defaultValue.Groups[1].Value, id, colid);
				}
				if (references.Success)
				{
					string referenced = LastPart(references.Groups[1].Value);
					object[] key = Row("select c.id, c.colid from syscolumns c inner join sysobjects o on o.id = c.id where o.name = @0 and o.type = 'U' and c.name = @1", referenced, references.Groups[2].Value.Trim().Trim('[', ']'));
					if (key == null) throw new StandInException(1767, "Foreign key 'FK_" + table + "_" + column + "' references invalid table '" + referenced + "'.");
					long foreignKeyId = Convert.ToInt64(Scalar("insert into sysobjects (name, uid, type, parent_obj) values (@0, @1, 'F', @2); select last_insert_rowid()", "FK_" + table + "_" + column, uid ?? 1, id));
					Scalar("insert into sysconstraints (constid, id, colid, status) values (@0, @1, @2, 3); insert into sysforeignkeys values (@0, @1, @2, @3, @4)", foreignKeyId, id, colid, key[0], key[1]);
				}
				definitions.Add("[" + column + "] " + (identity.Success ? "integer" : typeName + (c.Groups[3].Success ? "(" + c.Groups[3].Value + ")" : "")) + (defaultValue.Success ? " default " + defaultValue.Groups[1].Value : "") + (notNull && !identity.Success ? " not null" : ""));
			}
			if (primaryKey.Count > 0)
			{
				long keyId = Convert.ToInt64(Scalar("insert into sysobjects (name, uid, type, parent_obj) values (@0, @1, 'K', @2); select last_insert_rowid()", primaryKeyName, uid ?? 1, id));
				Scalar("insert into sysconstraints (constid, id, colid, status) values (@0, @1, 0, 1); insert into sysindexes values (@1, 1, @2)", keyId, id, primaryKeyName);
				for (int i = 0; i < primaryKey.Count; i++)
					Scalar("insert into sysindexkeys select id, 1, colid, @2 from syscolumns where id = @0 and name = @1", id, primaryKey[i], i + 1);
				definitions.Add("primary key ([" + string.Join("], [", primaryKey.ToArray()) + "])");
			}
			Scalar("create table " + SqliteName(table) + " (" + string.Join(", ", definitions.ToArray()) + ")");
			return new List<Result>();
		}

		/// <summary>
		/// Only the last part of the name is looked up, so an owner part such as dbo is ignored,
		/// whereas SQL Server resolves the object under the named owner.
		/// </summary>
		object ObjectId(string[] name, string filter)
		{
			object id = Scalar("select id from sysobjects where name = @0 and " + filter, name[name.Length - 1]);
			if (id == null) throw new StandInException(3701, "Cannot find the object '" + string.Join(".", name) + "', because it does not exist or you do not have permission.");
			return id;
		}

		object[] Row(string sql, params object[] values)
		{
			using (SqliteDataReader reader = Command(sql, values).ExecuteReader())
			{
				if (!reader.Read()) return null;
				object[] row = new object[reader.FieldCount];
				reader.GetValues(row);
				return row;
			}
		}

		/// <summary>Splits "[dbo].[Orders]", "dbo.Orders" or "Orders" into its unbracketed parts.</summary>
		static string[] NameParts(string name)
		{
			List<string> parts = new List<string>();
			foreach (Match part in Regex.Matches(name.Trim(), @"\[((?:[^\]]|\]\])*)\]|[^.\[\]]+"))
				parts.Add(part.Groups[1].Success ? part.Groups[1].Value.Replace("]]", "]") : part.Value.Trim());
			return parts.ToArray();
		}

		static string SqliteName(string name)
		{
			return "\"" + name.Replace("\"", "\"\"") + "\"";
		}

		static string LastPart(string name)
		{
			string[] parts = NameParts(name);
			return parts[parts.Length - 1];
		}

		/// <summary>Splits at the commas that stand outside parentheses and quotes.</summary>
		static List<string> SplitTopLevel(string text)
		{
			List<string> items = new List<string>();
			int depth = 0, start = 0;
			bool quoted = false;
			for (int i = 0; i < text.Length; i++)
			{
				char ch = text[i];
				if (ch == '\'') quoted = !quoted;
				else if (!quoted && ch == '(') depth++;
				else if (!quoted && ch == ')') depth--;
				else if (!quoted && depth == 0 && ch == ',')
				{
					items.Add(text.Substring(start, i - start));
					start = i + 1;
				}
			}
			if (text.Substring(start).Trim().Length > 0) items.Add(text.Substring(start));
			return items;
		}

		static object Lookup(string sql, object[] values)
		{
			for (int i = 0; i < values.Length; i++)
			{
				// Any owner part of a name argument is dropped, so object_id('x.T') finds T
				// whatever its owner, unlike SQL Server.
				if (values[i] is string && sql.Contains("name = @" + i)) values[i] = LastPart((string)values[i]);
			}
			return current.Scalar(sql, values);
		}

		/// <summary>
		/// user_name, like user_id below, takes exactly one argument here, while SQL Server also
		/// accepts none and then answers for the current user.
		/// </summary>
		[SqliteFunction(Name = "user_name", Arguments = 1, FuncType = FunctionType.Scalar)]
		class UserName : SqliteFunction { public override object Invoke(object[] a) { return Lookup("select name from sysusers where uid = @0", a); } }

		[SqliteFunction(Name = "user_id", Arguments = 1, FuncType = FunctionType.Scalar)]
		class UserId : SqliteFunction { public override object Invoke(object[] a) { return Lookup("select uid from sysusers where name = @0", a); } }

		[SqliteFunction(Name = "object_id", Arguments = 1, FuncType = FunctionType.Scalar)]
		class ObjectIdFunction : SqliteFunction { public override object Invoke(object[] a) { return Lookup("select id from sysobjects where name = @0", a); } }

		[SqliteFunction(Name = "object_name", Arguments = 1, FuncType = FunctionType.Scalar)]
		class ObjectName : SqliteFunction { public override object Invoke(object[] a) { return Lookup("select name from sysobjects where id = @0", a); } }

		/// <summary>
		/// Only AllowsNull, IsIdentity and IsRowGuidCol are answered and any other property gives
		/// null, while SQL Server supports many more, such as Precision.
		/// </summary>
		[SqliteFunction(Name = "columnproperty", Arguments = 3, FuncType = FunctionType.Scalar)]
		class ColumnProperty : SqliteFunction { public override object Invoke(object[] a) { return Lookup("select case lower(@2) when 'allowsnull' then isnullable when 'isidentity' then isidentity when 'isrowguidcol' then isrowguid end from syscolumns where id = @0 and name = @1", a); } }

		[SqliteFunction(Name = "ident_seed", Arguments = 1, FuncType = FunctionType.Scalar)]
		class IdentSeed : SqliteFunction { public override object Invoke(object[] a) { return Lookup("select ident_seed from syscolumns where isidentity = 1 and id = (select id from sysobjects where name = @0)", a); } }

		[SqliteFunction(Name = "ident_incr", Arguments = 1, FuncType = FunctionType.Scalar)]
		class IdentIncr : SqliteFunction { public override object Invoke(object[] a) { return Lookup("select ident_incr from syscolumns where isidentity = 1 and id = (select id from sysobjects where name = @0)", a); } }
	}
}
