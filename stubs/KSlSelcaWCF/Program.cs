// Stand-in for the business application server behind KSlSelcaBD.ServiceReference.IKSlSelcaWCF,
// which cannot be had here. It serves the contract over net.tcp with one in-memory SQLite database
// so that KSlSelca's calls can run end to end. Usage: KSlSelcaWCF.exe PORT USER PASSWORD [MAILDIR]
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.ServiceModel;
using System.ServiceModel.Description;
using KSlSelcaBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KSlSelcaWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Server : IKSlSelcaWCF
    {
        static SqliteConnection db;
        static string user, password, mailDir;
        string sessionUser, company;

        static void Main(string[] args)
        {
            ServiceHost host = Start(int.Parse(args[0]), args[1], args[2], args.Length > 3 ? args[3] : null);
            Console.WriteLine("Listening on " + host.Description.Endpoints[0].Address);
            Console.In.ReadToEnd();
            host.Close();
        }

        /// <summary>Opens the service at net.tcp://localhost:PORT/IKSlSelcaWCF; Close the host to stop it.</summary>
        public static ServiceHost Start(int port, string user, string password, string mailDir)
        {
            Server.user = user;
            Server.password = password;
            Server.mailDir = mailDir ?? Path.Combine(Path.GetTempPath(), "KSlSelcaWCF-mail");
            if (db == null)
            {
                db = new SqliteConnection("Data Source=:memory:");
                db.Open();
                Command("CREATE TABLE SALIDAS (COD_PROG TEXT, COD_USUA TEXT, COD_EMPR TEXT, FEC_SALI TEXT);" +
                        "CREATE TABLE PROGRAMAS (COD_PROG TEXT PRIMARY KEY, PATH TEXT)").ExecuteNonQuery();
            }
            ServiceHost host = new ServiceHost(typeof(Server));
            host.AddServiceEndpoint(typeof(IKSlSelcaWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/IKSlSelcaWCF");
            // Mono serves only ten sessions at a time unless told otherwise.
            host.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentCalls = 100, MaxConcurrentSessions = 100 });
            host.Open();
            return host;
        }

        static SqliteCommand Command(string sql, params object[] values)
        {
            SqliteCommand command = new SqliteCommand(sql, db);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i]);
            return command;
        }

        static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        static string Packet(DataTable table)
        {
            StringWriter writer = new StringWriter();
            table.WriteXml(writer, XmlWriteMode.WriteSchema);
            return writer.ToString();
        }

        static DataTable ReadPacket(object packet)
        {
            DataTable table = new DataTable();
            table.ReadXml(new StringReader((string)packet));
            return table;
        }

        static DataTable Fill(string name, SqliteCommand command, int count)
        {
            DataTable table = new DataTable(name);
            lock (db)
                new SqliteDataAdapter(command).Fill(0, Math.Max(count, 0), table);
            return table;
        }

        void CheckLogin()
        {
            if (sessionUser == null)
                throw new FaultException("This session has not logged in");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN != null && pDataIN.Length == 2 && Equals(pDataIN[0], user) && Equals(pDataIN[1], password))
            {
                sessionUser = user;
                pDataOUT = new object[] { user };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Wrong user or password";
            return 1;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN ?? new object[0];
            return pDataOUT.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            if (pDataIN == null || pDataIN.Length == 0)
                throw new FaultException("No company given");
            company = Convert.ToString(pDataIN[0]);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            lock (db)
                Command("INSERT INTO SALIDAS VALUES (@p0, @p1, @p2, @p3)", pStCodProg, sessionUser, company, DateTime.Now).ExecuteNonQuery();
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            lock (db)
                pDataOUT = (pArrPrograma ?? new object[0])
                    .Select(code => (object)Convert.ToString(Command("SELECT PATH FROM PROGRAMAS WHERE COD_PROG = @p0", code).ExecuteScalar()))
                    .ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN == null ? 0 : pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            List<object> values = new List<object>();
            pDataOUT = new object[0];
            pStError = "";
            try
            {
                lock (db)
                    using (SqliteDataReader reader = Command((string)pDataIN[0]).ExecuteReader())
                    {
                        if (reader.FieldCount == 0)
                            return reader.RecordsAffected;
                        int rows = 0;
                        for (; reader.Read(); rows++)
                            for (int i = 0; i < reader.FieldCount; i++)
                                values.Add(reader.IsDBNull(i) ? null : reader.GetValue(i));
                        pDataOUT = values.ToArray();
                        return rows;
                    }
            }
            catch (SqliteException ex)
            {
                pStError = ex.Message;
                return -1;
            }
        }

        public int EnviarCorreo(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            CheckLogin();
            pDataOut = new object[0];
            pStError = "";
            try
            {
                Directory.CreateDirectory(mailDir);
                SmtpClient client = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = mailDir };
                client.Send(new MailMessage((string)pDataIn[0], (string)pDataIn[1], (string)pDataIn[2], (string)pDataIn[3]));
                return 0;
            }
            catch (Exception ex)
            {
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            DataTable names = Fill("names", Command("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name"), 0);
            return string.Join("\n", names.Rows.Cast<DataRow>().Select(row => row[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckLogin();
            string sql = string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + Quote(ProviderName) : CommandText;
            DataTable table = Fill(ProviderName, Command(sql), Count);
            RecsOut = table.Rows.Count;
            return Packet(table);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            DataTable delta = ReadPacket(Delta);
            string[] columns = delta.Columns.Cast<DataColumn>().Select(column => column.ColumnName).ToArray();
            string sql = "INSERT OR REPLACE INTO " + Quote(ProviderName) + " (" + string.Join(", ", columns.Select(Quote)) +
                         ") VALUES (" + string.Join(", ", columns.Select((column, i) => "@p" + i)) + ")";
            List<string> errors = new List<string>();
            foreach (DataRow row in delta.Rows)
            {
                if (MaxErrors != -1 && errors.Count > MaxErrors)
                    break;
                try
                {
                    lock (db)
                        Command(sql, row.ItemArray).ExecuteNonQuery();
                }
                catch (SqliteException ex)
                {
                    errors.Add(ex.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : string.Join("\n", errors);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin();
            DataTable row = ReadPacket(Row);
            string sql = "SELECT * FROM " + Quote(ProviderName) + " WHERE " + Quote(row.Columns[0].ColumnName) + " = @p0";
            return Packet(Fill(ProviderName, Command(sql, row.Rows[0][0]), 0));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin();
            DataTable table = Fill(ProviderName, Command("SELECT * FROM " + Quote(ProviderName) + " LIMIT 0"), 0);
            return string.Join(",", table.Columns.Cast<DataColumn>().Select(column => column.ColumnName));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            lock (db)
                Params = Command(CommandText).ExecuteNonQuery();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return string.Join("\n", Data);
        }
    }
}
