using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KBiRgrupBD.Tests
{
    public class KBiRgrupTests : IClassFixture<StandIn>
    {
        const string NotLoggedIn = "No user has logged in on this session";
        readonly StandIn server;

        public KBiRgrupTests(StandIn server)
        {
            this.server = server;
        }

        KBiRgrup Open(StandIn to = null)
        {
            var client = new KBiRgrup();
            client.Set_Appserver("localhost", (to ?? server).Port.ToString());
            return client;
        }

        KBiRgrup Connect(StandIn to = null)
        {
            var client = Open(to);
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana" }, out _, out _));
            return client;
        }

        /// <summary>Makes the client's channel give up at once, so that its next call times out.</summary>
        static void TimeOutNextCall(KBiRgrup client)
        {
            // Reaches the client's private channel through the field named com; if that field is
            // renamed, GetField returns null and this line throws NullReferenceException.
            var channel = (IContextChannel)typeof(KBiRgrup).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
            channel.OperationTimeout = TimeSpan.FromTicks(1);
        }

        [Fact]
        public void Set_Appserver_StartsANewSessionWithTheServer()
        {
            using var client = Connect();
            client.Set_Appserver("localhost", server.Port.ToString());
            Assert.Contains(NotLoggedIn, Assert.Throws<COMException>(() => client.AS_GetProviderNames()).Message);
        }

        [Fact]
        public void ProgramLogin_ReturnsTheServersAnswer()
        {
            using var client = Open();
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "clave" }, out var output, out var error));
            Assert.Equal(new object[] { "ana", "clave" }, output);
            Assert.Equal("", error);
        }

        [Fact]
        public void ProgramLogin_RefusedOrUnreachable()
        {
            using var client = Open();
            Assert.Equal(1, client.ProgramLogin(new object[] { "" }, out _, out var reason));
            Assert.Equal("No user was given", reason);

            // FreePort returns a port that nothing listens on, so this login reaches no server;
            // the client is expected to report that through a non-empty error, with result 0 and
            // output 0, rather than by throwing.
            client.Set_Appserver("localhost", StandIn.FreePort().ToString());
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana" }, out var output, out var error));
            Assert.Equal(0, output);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void AS_GetRecords_SendsCommandTextAndParams()
        {
            object parameters = new object[] { 1, "a" }, ownerData = "od";
            using var client = Connect();
            // The echo is user, provider, Count, Options, CommandText and Params: the null
            // CommandText arrives as "", RecsOut is the two elements of Params, and parameters
            // holds "" after the call.
            var records = (object[])client.AS_GetRecords("dsp", 5, out var recsOut, 2, null, ref parameters, ref ownerData);
            Assert.Equal(new object[] { "ana", "dsp", 5, 2, "", new object[] { 1, "a" } }, records);
            Assert.Equal(2, recsOut);
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AS_GetRecords_WrapsParamsThatAreNoArray()
        {
            using var client = Connect();
            // Params that is no array reaches the server wrapped in a one-element array, with
            // DBNull turned into ""; index 5 of the echo is the Params slot after user, provider,
            // Count, Options and CommandText.
            foreach (var (given, sent) in new (object, object)[] { (DBNull.Value, ""), (5, 5) })
            {
                object parameters = given, ownerData = null;
                var records = (object[])client.AS_GetRecords("dsp", 1, out _, 0, "", ref parameters, ref ownerData);
                Assert.Equal(new object[] { sent }, records[5]);
                Assert.Equal("", parameters);
            }
        }

        [Fact]
        public void AS_ApplyUpdates_ReturnsTheResultOrDBNull()
        {
            using var client = Connect();
            object ownerData = "od";
            Assert.Equal(new object[] { "ana", "dsp", new object[] { 1, 2 } }, client.AS_ApplyUpdates("dsp", new object[] { 1, 2 }, -1, out var errors, ref ownerData));
            Assert.Equal(2, errors);
            Assert.Equal("od", ownerData);
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("dsp", null, -1, out errors, ref ownerData));
            Assert.Equal(0, errors);

            // Updates that the server may have applied are not sent again after a timeout.
            using var own = new StandIn();
            using var late = Connect(own);
            TimeOutNextCall(late);
            // The expected message begins with the full name of TimeoutException, so the call must
            // fail with the timeout itself rather than with the result of another attempt.
            Assert.StartsWith("System.TimeoutException", Assert.Throws<COMException>(() => late.AS_ApplyUpdates("dsp", new object[] { 1 }, -1, out _, ref ownerData)).Message);
        }

        [Fact]
        public void AS_DataRequest_SendsDBNullAsAnEmptyString()
        {
            using var client = Connect();
            // DBNull data arrives as a one-element array holding "", while an array is passed as
            // it is.
            Assert.Equal(new object[] { "ana", "dsp", new object[] { "" } }, client.AS_DataRequest("dsp", DBNull.Value));
            Assert.Equal(new object[] { "ana", "dsp", new object[] { 7 } }, client.AS_DataRequest("dsp", new object[] { 7 }));
        }

        [Fact]
        public void AS_GetProviderNames_ReturnsTheServersAnswer()
        {
            using var client = Connect();
            Assert.Equal("ana", client.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParams_ReturnsTheServersAnswer()
        {
            using var client = Connect();
            object ownerData = "od";
            Assert.Equal(new object[] { "ana", "dsp", "od" }, client.AS_GetParams("dsp", ref ownerData));
        }

        [Fact]
        public void AS_RowRequest_ReturnsTheServersAnswer()
        {
            using var client = Connect();
            object ownerData = null;
            Assert.Equal(new object[] { "ana", "dsp", "row", 3 }, client.AS_RowRequest("dsp", "row", 3, ref ownerData));
        }

        [Fact]
        public void AS_Execute_ReturnsParamsAndOwnerData()
        {
            using var client = Connect();
            object parameters = new object[] { 1 }, ownerData = "od";
            client.AS_Execute("dsp", "DELETE", ref parameters, ref ownerData);
            Assert.Equal(new object[] { "ana", "dsp", "DELETE", new object[] { 1 } }, parameters);
            Assert.Equal("od", ownerData);
        }

        [Fact]
        public void Generic_SendsDBNullAsAnEmptyString()
        {
            using var client = Connect();
            Assert.Equal(1, client.Generic(DBNull.Value, out var output));
            Assert.Equal(new object[] { "ana", "" }, output);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersClock()
        {
            using var client = Connect();
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_ReachesTheServer()
        {
            using var client = Connect();
            client.ActualizarSalidas("P01");
            Assert.Equal("ana: ActualizarSalidas P01", server.NextLine());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsTheServersOutput()
        {
            using var client = Connect();
            client.BuscarPathProgramaArreglo(new object[] { "P01" }, "x", "A", "ana", out var paths);
            Assert.Equal(new object[] { "ana", new object[] { "P01" }, "x", "A", "ana" }, paths);
        }

        [Fact]
        public void GenerarRMT_ReturnsTheServersResult()
        {
            using var client = Connect();
            Assert.Equal(2, client.GenerarRMT(new object[] { 1, 2 }));
        }

        [Fact]
        public void AsignaEmpresa_ReachesTheServer()
        {
            using var client = Connect();
            client.AsignaEmpresa(new object[] { "E1" });
            Assert.Equal("ana: AsignaEmpresa E1", server.NextLine());
        }

        [Fact]
        public void EjecutarSQL_ReturnsResultOutputAndError()
        {
            using var client = Connect();
            // The result is the element count, 1, and the output is the user followed by the
            // statement.
            Assert.Equal(1, client.EjecutarSQL(new object[] { "SELECT 1" }, out var output, out var error));
            Assert.Equal(new object[] { "ana", "SELECT 1" }, output);
            Assert.Equal("", error);

            // A statement that the server may have run is not run again after a timeout.
            using var own = new StandIn();
            using var late = Connect(own);
            TimeOutNextCall(late);
            Assert.StartsWith("System.TimeoutException", Assert.Throws<COMException>(() => late.EjecutarSQL(new object[] { "UPDATE T SET N = N + 1" }, out _, out _)).Message);
        }

        [Fact]
        public void ServerFaults_ComeOutAsCOMExceptionsWithTheReason()
        {
            using var client = Open();
            object data = new object[] { 1 }, ownerData = null;
            foreach (Action call in new Action[] {
                () => client.AS_ApplyUpdates("dsp", data, 0, out _, ref ownerData),
                () => client.AS_GetRecords("dsp", 0, out _, 0, "", ref data, ref ownerData),
                () => client.AS_DataRequest("dsp", data),
                () => client.AS_GetProviderNames(),
                () => client.AS_GetParams("dsp", ref ownerData),
                () => client.AS_RowRequest("dsp", data, 0, ref ownerData),
                () => client.AS_Execute("dsp", "", ref data, ref ownerData),
                () => client.Generic(data, out _),
                () => client.BuscarFechaServidor(),
                () => client.ActualizarSalidas("P01"),
                () => client.BuscarPathProgramaArreglo(data, "", "", "", out _),
                () => client.GenerarRMT(data),
                () => client.AsignaEmpresa(data),
                () => client.EjecutarSQL(data, out _, out _) })
            {
                Assert.Equal(NotLoggedIn, Assert.Throws<COMException>(call).Message);
            }
        }

        [Fact]
        public void ALostSession_IsRebuiltWithTheLastLoginForTheCallsThatReconnect()
        {
            using var own = new StandIn();
            var client = Connect(own);
            // Restart kills the process and starts another on the same port, so the session is
            // gone; the echoed "ana" shows AS_GetRecords reconnected and logged in again.
            own.Restart();
            object parameters = DBNull.Value, ownerData = null;
            Assert.Equal("ana", ((object[])client.AS_GetRecords("dsp", 1, out _, 0, "", ref parameters, ref ownerData))[0]);
            own.Restart();
            Assert.Equal(1, client.EjecutarSQL(new object[] { "SELECT 1" }, out var output, out _));
            Assert.Equal("ana", ((object[])output)[0]);
            own.Restart();
            // Generic is expected not to rebuild the session: after the third restart it fails
            // with a COMException holding this text.
            var lost = Assert.Throws<COMException>(() => client.Generic(DBNull.Value, out _));
            Assert.Contains("El tiempo de inactividad ha sido superado", lost.Message);
        }

        [Fact]
        public void Dispose_ClosesAnOpenChannelAndAbortsAFaultedOne()
        {
            var client = Connect();
            client.Dispose();
            // After Dispose a call fails, and the message starts with the ObjectDisposedException
            // type name.
            Assert.StartsWith("System.ObjectDisposedException", Assert.Throws<COMException>(() => client.Generic(DBNull.Value, out _)).Message);

            using var own = new StandIn();
            var faulted = Connect(own);
            own.Stop();
            // The first call that fails leaves the channel open, the second faults it.
            for (var i = 0; i < 2; i++) Assert.Throws<COMException>(() => faulted.Generic(DBNull.Value, out _));
            // This part passes only if Dispose returns without throwing on the faulted channel.
            faulted.Dispose();
        }
    }
}
