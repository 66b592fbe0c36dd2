using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KSlSelcaBD;
using Midas;
using Xunit;

namespace KSlSelcaBD.Tests
{
    /// <summary>Starts the stand-in server once, on a free port of localhost, for all the tests.</summary>
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// MailDir is a new directory name for each run, so the mail test finds only the mail it
        /// wrote there.
        /// </summary>
        public readonly string Port, MailDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        public ServiceHost Host;
        /// <summary>
        /// Keeps every client and its session open to the end of the run: Mono's listener loses a
        /// connection that arrives while another session of the same host is closing.
        /// </summary>
        public readonly List<KSlSelca> Clients = new List<KSlSelca>();

        public ServerFixture()
        {
            // Binding port 0 lets the operating system choose a free port; the listener is stopped
            // again so the service host can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Restart();
        }

        /// <summary>
        /// Closes the running host and opens a new one on the same port. Tables made earlier
        /// remain, because Server.Start creates the database only when its static connection is
        /// still null.
        /// </summary>
        public void Restart()
        {
            if (Host != null)
                Host.Close();
            // These credentials are the ones Connect and the login test send.
            Host = KSlSelcaWCF.Server.Start(int.Parse(Port), "ana", "secreto", MailDir);
        }

        public void Dispose()
        {
            Host.Close();
        }
    }

    public class KSlSelcaTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture server;

        public KSlSelcaTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// The client is added to Clients before it connects, so it stays open even when an assert
        /// fails. With login false, the session never logs in, and server calls that check the
        /// login raise a fault.
        /// </summary>
        KSlSelca Connect(bool login = true)
        {
            KSlSelca client = new KSlSelca();
            server.Clients.Add(client);
            client.Set_Appserver("localhost", server.Port);
            object dataOut;
            string error;
            if (login)
                Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            return client;
        }

        /// <summary>
        /// The result is the flat output array. For a SELECT it holds every column of each row in
        /// turn, so two rows of (A, B) give four items.
        /// </summary>
        object[] Sql(KSlSelca client, string sql)
        {
            object dataOut;
            string error;
            Assert.NotEqual(-1, client.EjecutarSQL(new object[] { sql }, out dataOut, out error));
            return (object[])dataOut;
        }

        /// <summary>
        /// Creates TABLE (ID, NAME), each insert into which runs for over a second on the server,
        /// and makes the client's next call time out long before that.
        /// </summary>
        void SlowDown(KSlSelca client, string table)
        {
            // N holds 1 to 12000 through a recursive CTE, and IF NOT EXISTS lets both SlowDown
            // calls share it. The trigger's cross join counts 12000 × 12000 = 144,000,000 pairs on
            // every insert. The slow table itself must be new, or CREATE TABLE fails and Sql
            // asserts.
            Sql(client, "CREATE TABLE IF NOT EXISTS N AS WITH RECURSIVE C(X) AS (SELECT 1 UNION ALL SELECT X + 1 FROM C WHERE X < 12000) SELECT X FROM C;" +
                        "CREATE TABLE " + table + " (ID, NAME); CREATE TRIGGER " + table + "_SLOW AFTER INSERT ON " + table + " BEGIN SELECT COUNT(*) FROM N a, N b; END");
            // Reads KSlSelca's private field com by reflection and casts it to IContextChannel.
            // The 200 ms timeout then applies to this client's later calls only.
            object channel = typeof(KSlSelca).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
            ((IContextChannel)channel).OperationTimeout = TimeSpan.FromMilliseconds(200);
        }

        [Fact]
        public void ProgramLoginAcceptsOnlyTheRightPassword()
        {
            KSlSelca client = Connect(false);
            object dataOut;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            // A wrong password is tried on a second client that has not logged in, and 1 is
            // expected.
            Assert.Equal(1, Connect(false).ProgramLogin(new object[] { "ana", "mal" }, out dataOut, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void GenericEchoesValuesAndSendsDBNullAsEmptyString()
        {
            KSlSelca client = Connect();
            object dataOut;
            Assert.Equal(2, client.Generic(new object[] { "a", 7 }, out dataOut));
            Assert.Equal(new object[] { "a", 7 }, (object[])dataOut);
            // Passing DBNull.Value instead of an array is expected to reach the server as a
            // one-item array holding "".
            Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServerDate()
        {
            // Allows one minute either way, since client and server run on the same machine.
            Assert.InRange(Connect().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasRecordsTheSessionUserAndCompany()
        {
            KSlSelca client = Connect();
            client.AsignaEmpresa(new object[] { "E1" });
            client.ActualizarSalidas("T4");
            // One row of two columns comes back as two items.
            Assert.Equal(new object[] { "ana", "E1" }, Sql(client, "SELECT COD_USUA, COD_EMPR FROM SALIDAS WHERE COD_PROG = 'T4'"));
        }

        [Fact]
        public void BuscarPathProgramaArregloFindsKnownPrograms()
        {
            KSlSelca client = Connect();
            // INSERT OR REPLACE keeps this valid if P1 is already in the shared database.
            Sql(client, "INSERT OR REPLACE INTO PROGRAMAS VALUES ('P1', '/bin/p1')");
            object dataOut;
            client.BuscarPathProgramaArreglo(new object[] { "P1", "NONE" }, "", "A", "ana", out dataOut);
            // An unknown code gives a null scalar, which the server turns into "".
            Assert.Equal(new object[] { "/bin/p1", "" }, (object[])dataOut);
        }

        [Fact]
        public void GenerarRMTCountsItsItems()
        {
            Assert.Equal(3, Connect().GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQLReturnsRowsOrTheError()
        {
            KSlSelca client = Connect();
            Sql(client, "CREATE TABLE T7 (A INTEGER, B TEXT)");
            Sql(client, "INSERT INTO T7 VALUES (1, 'x'), (2, NULL)");
            object dataOut;
            string error;
            Assert.Equal(2, client.EjecutarSQL(new object[] { "SELECT * FROM T7 ORDER BY A" }, out dataOut, out error));
            // SQLite integers come back as long, and NULL comes back as null.
            Assert.Equal(new object[] { 1L, "x", 2L, null }, (object[])dataOut);
            Assert.Equal(-1, client.EjecutarSQL(new object[] { "SELEC 1" }, out dataOut, out error));
            Assert.Contains("syntax error", error);

            // After this, calls on this client time out after 200 ms.
            SlowDown(client, "S7");
            Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "INSERT INTO S7 VALUES (1, 'x')" }, out dataOut, out error));
            // The insert that timed out on the client is expected to have been committed on the
            // server anyway.
            Assert.Equal(new object[] { 1L }, Sql(client, "SELECT COUNT(*) FROM S7"));
        }

        [Fact]
        public void EnviarCorreoWritesTheMailOrTheError()
        {
            KSlSelca client = Connect();
            object dataOut;
            string error;
            Assert.Equal(0, client.EnviarCorreo(new object[] { "a@example.com", "b@example.com", "Asunto 8", "Cuerpo" }, out dataOut, out error));
            // Single() expects exactly one .eml file in the fresh MailDir.
            Assert.Contains("Asunto 8", File.ReadAllText(Directory.GetFiles(server.MailDir, "*.eml").Single()));
            // "no address" is not a valid mail address, so building the message fails and the
            // server returns 1 with the error text.
            Assert.Equal(1, client.EnviarCorreo(new object[] { "no address", "b@example.com", "S", "B" }, out dataOut, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void ProviderCallsGoThroughIAppServer()
        {
            KSlSelca client = Connect();
            Sql(client, "CREATE TABLE T9 (ID INTEGER PRIMARY KEY, NAME TEXT)");
            Sql(client, "INSERT INTO T9 VALUES (1, 'uno'), (2, 'dos')");
            // KSlSelca implements IAppServer, so these calls go through that interface.
            IAppServer appServer = client;
            object ownerData = null, parameters = DBNull.Value;
            Assert.Contains("T9", ((string)appServer.AS_GetProviderNames()).Split('\n'));
            Assert.Equal("ID,NAME", appServer.AS_GetParams("T9", ref ownerData));

            int count;
            // Count 1 limits the packet to one row, and the test expects the DBNull parameters to
            // come back as "".
            string packet = (string)appServer.AS_GetRecords("T9", 1, out count, 0, null, ref parameters, ref ownerData);
            Assert.Equal(1, count);
            Assert.Equal("", parameters);
            // The packet is DataTable XML. Replacing "uno" with "one" makes INSERT OR REPLACE
            // overwrite row 1 by its primary key. With no errors, the server's null result is
            // expected as DBNull.Value, with an error count of 0.
            Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("T9", packet.Replace("uno", "one"), -1, out count, ref ownerData));
            Assert.Equal(0, count);
            // RowRequest fetches the row again by the packet's first column (ID = 1), so it shows
            // the updated name.
            Assert.Contains("one", (string)appServer.AS_RowRequest("T9", packet, 0, ref ownerData));

            appServer.AS_Execute("T9", "DELETE FROM T9 WHERE ID = 2", ref parameters, ref ownerData);
            // The deleted-row count comes back in Params.
            Assert.Equal(1, parameters);
            Assert.Equal("", appServer.AS_DataRequest("T9", DBNull.Value));
            Assert.Equal("a\nb", appServer.AS_DataRequest("T9", new object[] { "a", "b" }));

            SlowDown(client, "S9");
            // The packet's columns (ID, NAME) match S9, so the insert runs and is slowed by the
            // trigger.
            Assert.Throws<COMException>(() => appServer.AS_ApplyUpdates("S9", packet, -1, out count, ref ownerData));
            Assert.Equal(new object[] { 1L }, Sql(client, "SELECT COUNT(*) FROM S9"));
        }

        [Fact]
        public void CallsReconnectAndLogInAgainAfterTheServerRestarts()
        {
            KSlSelca client = Connect();
            KSlSelca noReconnect = Connect();
            // Both clients logged in to the host that is closed here.
            server.Restart();
            object ownerData = null, parameters = DBNull.Value;
            int count;
            ((IAppServer)client).AS_GetRecords("SALIDAS", 0, out count, 0, "SELECT 1", ref parameters, ref ownerData);
            Assert.Equal(1, count);
            // This client is expected to fail instead, with a COMException carrying the message
            // checked below.
            Exception ex = Assert.Throws<COMException>(() => noReconnect.BuscarFechaServidor());
            Assert.Contains("El tiempo de inactividad", ex.Message);
        }

        [Fact]
        public void FailuresBecomeCOMExceptions()
        {
            // A client that was never given a server is also expected to throw a COMException.
            Assert.Throws<COMException>(() => new KSlSelca().GenerarRMT(new object[0]));
            Exception ex = Assert.Throws<COMException>(() => Connect(false).GenerarRMT(new object[0]));
            // The server's "not logged in" fault text is expected in the COMException message.
            Assert.Contains("not logged in", ex.Message);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            KSlSelca client = Connect();
            client.Dispose();
            Assert.Throws<COMException>(() => client.GenerarRMT(new object[0]));
            // Gives the following tests a fresh host after this session has closed; see the note
            // on Clients.
            server.Restart();
        }
    }
}
