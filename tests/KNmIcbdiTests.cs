/*
 * Runs a KNmIcbdi client against AppServerService, hosted in-process on a loopback port. Each test
 * begins with the client logged in as "ana". Dispose then disposes the client and aborts the host.
 * Save and Records work on a provider name unique to the test, and ComMessage returns the text of
 * the COMException the client is expected to raise. Drop aborts and restarts the host on the same
 * port, so the client's existing channel is dead but a new listener is there for a reconnect.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;

using AppServer;
using Xunit;

namespace KNmIcbdiBD.Tests
{
    /// <summary>
    /// Each test starts the stand-in application server on a free localhost port and drives a
    /// logged-in KNmIcbdi over its real net.tcp channel.
    /// </summary>
    public class KNmIcbdiTests : IDisposable
    {
        /// <summary>
        /// The tests expect this text after the exception type name when a call fails on a dropped
        /// channel: directly after it for AS_* calls, and after two spaces for BuscarFechaServidor
        /// and EjecutarSQL.
        /// </summary>
        private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        private readonly int port;
        private ServiceHost host;
        private readonly KNmIcbdi k = new KNmIcbdi();
        // Providers are shared by all sessions, so each test gets a name of its own.
        private readonly string prov = Guid.NewGuid().ToString("N");
        /// <summary>
        /// Passed by ref to every provider call; SaveThroughProvider checks that it comes back
        /// unchanged.
        /// </summary>
        private object ownerData = "";

        public KNmIcbdiTests()
        {
            // Port 0 makes the operating system choose a free port; the listener is stopped again
            // so that the service host can bind to it.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            host = AppServerService.Start(port);
            k.Set_Appserver("localhost", port.ToString());
            // Later tests rely on this login, for example EjecutarSQL echoing "ana" as the session
            // user.
            Assert.Equal(0, Login(k, "ana", "secreto"));
        }

        public void Dispose()
        {
            k.Dispose();
            // Abort shuts the host down at once, without waiting for open sessions to close.
            host.Abort();
        }

        private static int Login(KNmIcbdi c, string user, string password)
        {
            object dataOut;
            string error;
            // Only the return code is kept; the output and error text are discarded.
            return c.ProgramLogin(new object[] { user, password }, out dataOut, out error);
        }

        /// <summary>
        /// Drops the server side of every session: the next call sees a dead connection.
        /// </summary>
        private void Drop()
        {
            // Aborting ends the server side of every session. The providers dictionary is static,
            // so records saved before the drop are still there after the restart.
            host.Abort();
            host = AppServerService.Start(port);
        }

        private void ReloginAndDrop()
        {
            // Sets the address again and logs in, so the next case in
            // DroppedConnection_CallsWithoutRetryGiveMessages starts on a logged-in channel before
            // the drop.
            k.Set_Appserver("localhost", port.ToString());
            Login(k, "ana", "secreto");
            Drop();
        }

        private void Save(string text)
        {
            int errorCount;
            // The server creates the provider on its first update and appends the bytes as one
            // record.
            k.AS_ApplyUpdates(prov, Encoding.UTF8.GetBytes(text), 0, out errorCount, ref ownerData);
        }

        private string Records()
        {
            int recsOut;
            object p = DBNull.Value;
            // Count -1 asks for every record. The server concatenates their bytes, so records "a"
            // and "b" read back as "ab".
            return Encoding.UTF8.GetString((byte[])k.AS_GetRecords(prov, -1, out recsOut, 0, null, ref p, ref ownerData));
        }

        private static string ComMessage(Action call)
        {
            // Assert.Throws requires the exact type COMException, not a subclass.
            return Assert.Throws<COMException>(call).Message;
        }

        [Fact]
        public void Dispose_ClosesChannel()
        {
            k.Dispose();
            // After Dispose, the client's message is expected to name ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", ComMessage(() => k.AS_GetProviderNames()));
        }

        [Fact]
        public void ProgramLogin_GivesCodeOutputAndError()
        {
            KNmIcbdi c = new KNmIcbdi();
            c.Set_Appserver("localhost", port.ToString());
            object dataOut;
            string error;
            Assert.Equal(0, c.ProgramLogin(new object[] { "luis", "clave" }, out dataOut, out error));
            Assert.Equal("luis", ((object[])dataOut)[0]);
            // The same client logs in again with an empty password, which the server refuses with
            // code 1 and its own text.
            Assert.Equal(1, c.ProgramLogin(new object[] { "luis", "" }, out dataOut, out error));
            Assert.Equal("Password required", error);
            c.Dispose();
        }

        [Fact]
        public void ReadThroughProvider()
        {
            Save("a");
            Save("b");
            // Calls go through the Midas.IAppServer interface, where AS_GetRecords takes Params as
            // a plain object.
            Midas.IAppServer srv = k;
            Assert.Contains(prov, (string)srv.AS_GetProviderNames());
            int recsOut;
            object p = new object[] { 1, "x" };
            // Count 1 takes only the first of the two saved records, "a".
            Assert.Equal("a", Encoding.UTF8.GetString((byte[])srv.AS_GetRecords(prov, 1, out recsOut, 0, "", ref p, ref ownerData)));
            Assert.Equal(1, recsOut);
            // Params sent as an array is expected back as an empty string.
            Assert.Equal("", p);
            // The server answers AS_GetParams with the provider's record count, 2 here.
            Assert.Equal(2, srv.AS_GetParams(prov, ref ownerData));
            // Rows are zero-based, so row 1 is the second record, "b".
            Assert.Equal("b", Encoding.UTF8.GetString((byte[])srv.AS_RowRequest(prov, 1, 0, ref ownerData)));
        }

        [Fact]
        public void SaveThroughProvider()
        {
            int errorCount;
            ownerData = "od";
            // The server returns null from AS_ApplyUpdates; the client is expected to turn that
            // into DBNull.Value.
            Assert.Equal(DBNull.Value, k.AS_ApplyUpdates(prov, Encoding.UTF8.GetBytes("a"), 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            Assert.Equal("od", ownerData);
            Assert.Equal("a", Records());
        }

        [Fact]
        public void DataRequest()
        {
            // The server joins the data with commas: "a" and 1 give "a,1".
            Assert.Equal("a,1", k.AS_DataRequest(prov, new object[] { "a", 1 }));
        }

        [Fact]
        public void Execute()
        {
            Save("a");
            object p = "";
            // DELETE empties the provider but keeps it, so AS_GetParams gives 0 instead of an
            // unknown-provider fault.
            k.AS_Execute(prov, "DELETE", ref p, ref ownerData);
            Assert.Equal(0, k.AS_GetParams(prov, ref ownerData));
        }

        [Fact]
        public void Generic()
        {
            object dataOut;
            Assert.Equal(2, k.Generic(new object[] { 1, "b" }, out dataOut));
            // The server returns the element count and the array reversed: {1, "b"} gives 2 and
            // {"b", 1}.
            Assert.Equal(new object[] { "b", 1 }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            // The server reports its DateTime.Now from the same machine, so one minute either side
            // is ample.
            Assert.InRange(k.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas()
        {
            // Passes as long as no exception comes back; the server only prints the code.
            k.ActualizarSalidas("KNM01");
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            object dataOut;
            k.BuscarPathProgramaArreglo(new object[] { "KNM01" }, "-x", "A", "ana", out dataOut);
            // The server combines its base directory with "KNM01.exe", then adds a space and the
            // parameters.
            Assert.EndsWith("KNM01.exe -x", (string)((object[])dataOut)[0]);
        }

        [Fact]
        public void GenerarRMT()
        {
            Assert.Equal(3, k.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa_AndEjecutarSQL()
        {
            // The company is stored in the server's session and echoed by EjecutarSQL, along with
            // the text and the user.
            k.AsignaEmpresa(new object[] { "ACME" });
            object dataOut;
            string error;
            Assert.Equal(0, k.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1", "ana", "ACME" }, dataOut);
            Assert.Equal(1, k.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Empty SQL text", error);
        }

        [Fact]
        public void Reconnect_ReplaysLoginAndRetriesOnce()
        {
            Save("a");
            Drop();
            // The read on the dead channel is expected to reconnect, log in again and retry,
            // finding "a" because the providers survive the restart.
            Assert.Equal("a", Records());
            // Under Mono a drop shows as a timeout: an update or a statement may have run on the
            // server, so the channel is rebuilt and logged in again but nothing is sent twice.
            Drop();
            Assert.Equal("System.TimeoutException" + Inactividad, ComMessage(() => Save("b")));
            // Only "a" comes back, so the failed update of "b" was not retried.
            Assert.Equal("a", Records());
            Drop();
            object dataOut;
            string error;
            Assert.Equal("System.TimeoutException  " + Inactividad, ComMessage(() => k.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error)));
            // The call after the failure runs on the rebuilt channel, with the session logged in
            // again as "ana".
            Assert.Equal(0, k.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal("ana", ((object[])dataOut)[1]);
        }

        [Fact]
        public void Reconnect_RefusedLoginThrowsServerText()
        {
            // The last login attempted used an empty password. After the drop, its replay is
            // refused, and the server's text becomes the message of the failing read.
            Assert.Equal(1, Login(k, "ana", ""));
            Drop();
            Assert.Equal("Password required", ComMessage(() => Records()));
        }

        /// <summary>
        /// A dropped channel stays broken, so each case starts on a new logged-in channel. (Under
        /// Mono a call on a channel that never sent anything hangs after a drop.)
        /// </summary>
        [Fact]
        public void DroppedConnection_CallsWithoutRetryGiveMessages()
        {
            Drop();
            Assert.Equal("System.TimeoutException" + Inactividad, ComMessage(() => k.AS_GetProviderNames()));
            ReloginAndDrop();
            Assert.Equal("System.TimeoutException  " + Inactividad, ComMessage(() => k.BuscarFechaServidor()));
            ReloginAndDrop();
            object p = "";
            Assert.Equal("System.TimeoutException" + Inactividad, ComMessage(() => k.AS_Execute(prov, "DELETE", ref p, ref ownerData)));
            ReloginAndDrop();
            object dataOut;
            string error;
            // On a dropped channel, ProgramLogin is expected to return 0 with output 0 and a
            // non-empty error instead of throwing.
            Assert.Equal(0, k.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void ServerFault_BecomesComExceptionWithItsMessage()
        {
            // Nothing has been saved under this provider name yet, so the server faults with its
            // own text.
            Assert.Equal("Unknown provider " + prov, ComMessage(() => k.AS_GetParams(prov, ref ownerData)));
            Save("a");
            object p = "";
            // The server accepts only DELETE as command text.
            Assert.Equal("Unknown command UPDATE", ComMessage(() => k.AS_Execute(prov, "UPDATE", ref p, ref ownerData)));
            KNmIcbdi c = new KNmIcbdi();
            c.Set_Appserver("localhost", port.ToString());
            // A new client that never logged in hits the server's session check.
            Assert.Equal("Session not logged in", ComMessage(() => c.BuscarFechaServidor()));
            c.Dispose();
        }

        [Fact]
        public void Conversions_DBNullAndSingleValues()
        {
            Save("a");
            int recsOut;
            object p = 5;
            k.AS_GetRecords(prov, -1, out recsOut, 0, null, ref p, ref ownerData);
            // A single Params value, 5, is expected back as an empty string, as an array was in
            // ReadThroughProvider.
            Assert.Equal("", p);
            Assert.Equal("", k.AS_DataRequest(prov, DBNull.Value));
            object dataOut;
            // The server reverses its input, so a result of 1 and {""} means DBNull.Value reached
            // it as the one-element array {""}.
            Assert.Equal(1, k.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }
    }
}
