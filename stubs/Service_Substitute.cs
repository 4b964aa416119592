// Replacement of the data service (WsGESubstitute): checks each request's MD5 signature and runs
// the pages' SQL on a SQLite file through Mono.Data.Sqlite; mails go to a pickup folder.
// The file is made from the embedded demo.sql when it is missing.
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using Mono.Data.Sqlite;

namespace WsGESubstitute
{
    public class Service_Substitute
    {
        private static readonly object createLock = new object();

        private static string Setting(string key, string fallback)
        {
            string value = ConfigurationManager.AppSettings[key];
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        private static string SitePath(string path)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
        }

        private static string DatabaseFile
        {
            get { return SitePath(Setting("SqliteDatabase", "App_Data/septic.db")); }
        }

        private static bool HashOK(string text, string hash)
        {
            byte[] data = MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(text + Setting("SharedSecret", "")));
            StringBuilder sb = new StringBuilder();
            foreach (byte b in data)
                sb.Append(b.ToString("x2"));
            return sb.ToString() == hash;
        }

        private static void CheckHash(string text, string hash)
        {
            if (!HashOK(text, hash))
                throw new UnauthorizedAccessException("Forespørgslen er afvist: forkert signatur.");
        }

        private static SqliteConnection Open()
        {
            lock (createLock)
            {
                if (!File.Exists(DatabaseFile))
                    CreateDatabase();
            }
            SqliteConnection connection = new SqliteConnection("Data Source=" + DatabaseFile + ";Version=3;");
            connection.Open();
            return connection;
        }

        private static void CreateDatabase()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(DatabaseFile));
            string newFile = DatabaseFile + ".new";
            File.Delete(newFile);
            string sql;
            using (Stream stream = typeof(Service_Substitute).Assembly.GetManifestResourceStream("demo.sql"))
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                sql = reader.ReadToEnd();
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + newFile + ";Version=3;"))
            {
                connection.Open();
                using (SqliteCommand command = new SqliteCommand(sql, connection))
                    command.ExecuteNonQuery();
            }
            File.Move(newFile, DatabaseFile);
        }

        private static DataTable ReadTable(IDataReader reader)
        {
            DataTable table = new DataTable();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string name = reader.GetName(i);
                table.Columns.Add(table.Columns.Contains(name) || name.Length == 0 ? "Column" + i : name, typeof(object));
            }
            while (reader.Read())
            {
                object[] values = new object[reader.FieldCount];
                reader.GetValues(values);
                table.Rows.Add(values);
            }
            return table;
        }

        private static DataSet Query(string[] sql)
        {
            DataSet dataSet = new DataSet();
            using (SqliteConnection connection = Open())
            {
                foreach (string statement in sql)
                {
                    using (SqliteCommand command = new SqliteCommand(SqlServerDialect.ToSqlite(statement), connection))
                    using (IDataReader reader = command.ExecuteReader())
                        dataSet.Tables.Add(ReadTable(reader));
                }
            }
            return dataSet;
        }

        public string ConnectedToDB()
        {
            using (SqliteConnection connection = Open())
                return "Forbundet til " + Path.GetFileName(DatabaseFile) + " (SQLite " + connection.ServerVersion + ")";
        }

        public string GetWsVersion()
        {
            return "1.1.3";
        }

        public DataSet Get(string sql, string hash)
        {
            CheckHash(sql, hash);
            return Query(new string[] { sql });
        }

        public DataSet GetMultiple(string[] sql, string hash)
        {
            CheckHash(string.Concat(sql), hash);
            return Query(sql);
        }

        public int Set(string sql, string hash)
        {
            return SetMultiple(new string[] { sql }, hash, sql);
        }

        public int SetMultiple(string[] sql, string hash)
        {
            return SetMultiple(sql, hash, string.Concat(sql));
        }

        private static int SetMultiple(string[] sql, string hash, string signed)
        {
            CheckHash(signed, hash);
            using (SqliteConnection connection = Open())
            using (SqliteTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    int rows = 0;
                    foreach (string statement in sql)
                    {
                        using (SqliteCommand command = new SqliteCommand(SqlServerDialect.ToSqlite(statement), connection, transaction))
                            rows += command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                    return rows;
                }
                catch (SqliteException)
                {
                    transaction.Rollback();
                    return -1;
                }
            }
        }

        public string[] GetMultipleSeq_no(string[] tableNames, string hash)
        {
            CheckHash(string.Concat(tableNames), hash);
            string[] numbers = new string[tableNames.Length];
            using (SqliteConnection connection = Open())
            using (SqliteTransaction transaction = connection.BeginTransaction())
            {
                for (int i = 0; i < tableNames.Length; i++)
                {
                    using (SqliteCommand command = new SqliteCommand("UPDATE increment SET last_used = last_used + 1 WHERE table_name = ?; SELECT last_used FROM increment WHERE table_name = ?", connection, transaction))
                    {
                        command.Parameters.Add(new SqliteParameter { Value = tableNames[i] });
                        command.Parameters.Add(new SqliteParameter { Value = tableNames[i] });
                        object number = command.ExecuteScalar();
                        if (number == null)
                            throw new ArgumentException("Ingen nummerserie for " + tableNames[i]);
                        numbers[i] = number.ToString();
                    }
                }
                transaction.Commit();
            }
            return numbers;
        }

        public bool SaveFileToDB(string sql, byte[] file, string hash)
        {
            CheckHash(sql + Encoding.ASCII.GetString(file), hash);
            using (SqliteConnection connection = Open())
            using (SqliteCommand command = new SqliteCommand(SqlServerDialect.ToSqlite(sql), connection))
            {
                command.Parameters.Add(new SqliteParameter(DbType.Binary) { Value = file });
                return command.ExecuteNonQuery() > 0;
            }
        }

        public bool SendMail(string from, string to, string subject, byte[] body, string hash, string configPath)
        {
            string text = Encoding.ASCII.GetString(body);
            if (!HashOK(from + to + subject + text, hash))
                return false;
            string folder = SitePath(Setting("MailFolder", "App_Data/Mail"));
            Directory.CreateDirectory(folder);
            try
            {
                using (MailMessage message = new MailMessage(from, to, subject, text))
                {
                    message.IsBodyHtml = true;
                    SmtpClient client = new SmtpClient();
                    client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                    client.PickupDirectoryLocation = folder;
                    client.Send(message);
                }
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is SmtpException || ex is ArgumentException)
            {
                return false;
            }
        }
    }
}
