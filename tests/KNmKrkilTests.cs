using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Proxies;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using AppServer;
using KNmKrkilBD;
using Xunit;

public class KNmKrkilTests : IDisposable
{
    readonly ServerOutput serverOut = new ServerOutput();
    readonly int port = FreePort();
    ServiceHost host;
    readonly KNmKrkil client = new KNmKrkil();

    // Hosts the stand-in server in this process and connects and logs in as the example does.
    public KNmKrkilTests()
    {
        Console.SetOut(TextWriter.Synchronized(serverOut));
        host = KNmKrkilWCF.Open(port);
        client.Set_Appserver("localhost", port.ToString());
        // Every test starts logged in, and the log already holds one ProgramLogin(["ana"]) line,
        // which the first test and the reconnect test rely on.
        Assert.Equal(0, Login("ana"));
    }

    public void Dispose()
    {
        client.Dispose();
        host.Abort();
    }

    // Holds the stand-in's answer to one operation back after it has printed the call, as a
    // server that is slow to reply would.
    class ServerOutput : StringWriter
    {
        public string SlowOperation = "-";

        public override void WriteLine(string value)
        {
            base.WriteLine(value);
            if (value.StartsWith(SlowOperation + "(")) Thread.Sleep(2000);
        }
    }

    // Makes the client give up on an answer after one second.
    void ShortenTimeout()
    {
        // Reads KNmKrkil's non-public field com, which holds the client's channel proxy. If that
        // field is renamed, GetField gives null and this line throws NullReferenceException.
        object proxy = typeof(KNmKrkil).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
        ((IContextChannel)proxy).OperationTimeout = TimeSpan.FromSeconds(1);
    }

    int Count(string call)
    {
        // Splitting on the text gives one more piece than there are matches: "A x B x C" split on
        // "x" gives three pieces, so the count is 2.
        return serverOut.ToString().Split(new[] { call }, StringSplitOptions.None).Length - 1;
    }

    static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    int Login(string user)
    {
        object dataOut;
        string error;
        return client.ProgramLogin(new object[] { user }, out dataOut, out error);
    }

    void DropConnection()
    {
        // Aborting cuts every open session. The reopened host starts new per-session instances
        // whose user is null, so the client's next call needs a new connection and a new login.
        host.Abort();
        host = KNmKrkilWCF.Open(port);
    }

    string GetRecords(string commandText, ref object parameters)
    {
        int recsOut;
        object ownerData = "";
        return Encoding.UTF8.GetString((byte[])client.AS_GetRecords("dsUsuarios", 5, out recsOut, 0, commandText, ref parameters, ref ownerData));
    }

    [Fact]
    public void SetAppserverConnectsToTheGivenHostAndPort()
    {
        Assert.Contains("ProgramLogin([\"ana\"])", serverOut.ToString());
        // With no listener on a fresh port, Set_Appserver itself throws, so the connection is
        // opened there and not on the first call.
        Assert.ThrowsAny<Exception>(() => new KNmKrkil().Set_Appserver("localhost", FreePort().ToString()));
    }

    [Fact]
    public void ProgramLoginReturnsResultDataAndErrorText()
    {
        object dataOut;
        string error;
        Assert.Equal(0, client.ProgramLogin(new object[] { "luis" }, out dataOut, out error));
        Assert.Equal(new object[] { "luis" }, (object[])dataOut);
        Assert.Equal(1, client.ProgramLogin(new object[] { "" }, out dataOut, out error));
        Assert.Equal("Login refused: no user given", error);
    }

    [Fact]
    public void AsGetRecordsReturnsThePacketAndClearsParams()
    {
        int recsOut;
        object parameters = new object[] { "ana", 7 };
        object ownerData = "od";
        object packet = client.AS_GetRecords("dsUsuarios", 5, out recsOut, 0, "SELECT 1", ref parameters, ref ownerData);
        Assert.Equal("AS_GetRecords(\"dsUsuarios\", 5, 0, \"SELECT 1\", [\"ana\", 7], \"od\")", Encoding.UTF8.GetString((byte[])packet));
        Assert.Equal(5, recsOut);
        Assert.Equal("", parameters);
    }

    [Fact]
    public void AsGetRecordsSendsNullCommandTextAsEmptyAndWrapsParamsInAnArray()
    {
        // A null command text reaches the server as "", and DBNull parameters arrive as the
        // one-item array [""]. The plain value 42 arrives wrapped as [42].
        object parameters = DBNull.Value;
        Assert.Contains("\"\", [\"\"]", GetRecords(null, ref parameters));
        parameters = 42;
        Assert.Contains("\"x\", [42]", GetRecords("x", ref parameters));
    }

    [Fact]
    public void AsApplyUpdatesHandsANullAnswerOnAsDBNull()
    {
        int errorCount;
        object ownerData = "od";
        object result = client.AS_ApplyUpdates("dsUsuarios", Encoding.UTF8.GetBytes("delta"), -1, out errorCount, ref ownerData);
        Assert.Equal(DBNull.Value, result);
        Assert.Equal(0, errorCount);
        Assert.Equal("AS_ApplyUpdates(\"dsUsuarios\", byte[5], -1, \"od\")", ownerData);

        // A delta the server took but answered too late is not sent a second time.
        ShortenTimeout();
        serverOut.SlowOperation = "AS_ApplyUpdates";
        Assert.Throws<COMException>(() => client.AS_ApplyUpdates("dsUsuarios", Encoding.UTF8.GetBytes("delta 2"), -1, out errorCount, ref ownerData));
        // "delta 2" is 7 UTF-8 bytes, so byte[7] matches only the second delta; a count of 1 means
        // it reached the server once.
        Assert.Equal(1, Count("byte[7]"));
    }

    [Fact]
    public void AsGetParamsAndAsGetProviderNames()
    {
        object ownerData = "od";
        Assert.Equal("AS_GetParams(\"dsNomina\", \"od\")", client.AS_GetParams("dsNomina", ref ownerData));
        Assert.Equal("dsNomina", client.AS_GetProviderNames());
    }

    [Fact]
    public void AsDataRequestAsRowRequestAndAsExecute()
    {
        object ownerData = "od";
        Assert.Equal("AS_DataRequest(\"dsUsuarios\", [\"a\", 1])", client.AS_DataRequest("dsUsuarios", new object[] { "a", 1 }));
        Assert.Equal("AS_RowRequest(\"dsUsuarios\", \"row\", 2, \"od\")", client.AS_RowRequest("dsUsuarios", "row", 2, ref ownerData));
        object parameters = "p";
        client.AS_Execute("dsUsuarios", "DELETE", ref parameters, ref ownerData);
        Assert.Equal("AS_Execute(\"dsUsuarios\", \"DELETE\", \"p\", \"od\")", ownerData);
    }

    [Fact]
    public void GenericReturnsTheServerResultAndData()
    {
        object dataOut;
        Assert.Equal(2, client.Generic(new object[] { "op", 3 }, out dataOut));
        Assert.Equal(new object[] { "op", 3 }, (object[])dataOut);
    }

    [Fact]
    public void AsDataRequestAndGenericSendDBNullAsOneEmptyString()
    {
        // DBNull is sent as [""], so Generic returns 1, the length of that array.
        Assert.Equal("AS_DataRequest(\"dsUsuarios\", [\"\"])", client.AS_DataRequest("dsUsuarios", DBNull.Value));
        object dataOut;
        Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
        Assert.Equal(new object[] { "" }, (object[])dataOut);
    }

    [Fact]
    public void BuscarFechaServidorReturnsTheServerDate()
    {
        Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidasAndAsignaEmpresaReachTheServer()
    {
        client.ActualizarSalidas("NM001");
        client.AsignaEmpresa(new object[] { "01", "Empresa" });
        Assert.Contains("ActualizarSalidas(\"NM001\")", serverOut.ToString());
        Assert.Contains("AsignaEmpresa([\"01\", \"Empresa\"])", serverOut.ToString());
    }

    [Fact]
    public void BuscarPathProgramaArregloReturnsThePaths()
    {
        object dataOut;
        client.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "-x", "A", "ana", out dataOut);
        Assert.Equal(new object[] { "A/ana/NM001?-x", "A/ana/NM002?-x" }, (object[])dataOut);
    }

    [Fact]
    public void GenerarRMTReturnsTheServerResult()
    {
        Assert.Equal(3, client.GenerarRMT(new object[] { "2026", "12", "01" }));
    }

    [Fact]
    public void EjecutarSQLReturnsResultDataAndErrorText()
    {
        object dataOut;
        string error;
        Assert.Equal(0, client.EjecutarSQL(new object[] { "UPDATE T SET A = 1" }, out dataOut, out error));
        Assert.Equal(new object[] { "UPDATE T SET A = 1" }, (object[])dataOut);
        Assert.Equal(1, client.EjecutarSQL(new object[] { "" }, out dataOut, out error));
        Assert.Equal("EjecutarSQL: empty statement", error);

        // A statement the server ran but answered too late is not run a second time.
        ShortenTimeout();
        serverOut.SlowOperation = "EjecutarSQL";
        Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "UPDATE T SET A = 2" }, out dataOut, out error));
        // A count of 1 means the server saw the statement only once, from the call that timed out.
        Assert.Equal(1, Count("UPDATE T SET A = 2"));
    }

    [Fact]
    public void ServerFaultsReachTheCallerAsComExceptions()
    {
        object parameters = "p", ownerData = "od";
        COMException ex = Assert.Throws<COMException>(() => client.AS_Execute("dsUsuarios", "", ref parameters, ref ownerData));
        Assert.Equal("AS_Execute: empty command text", ex.Message);
    }

    [Fact]
    public void ADroppedConnectionReconnectsReplaysTheLoginAndRetries()
    {
        DropConnection();
        object parameters = "p";
        Assert.Contains("\"SELECT 2\", [\"p\"]", GetRecords("SELECT 2", ref parameters));
        // One login comes from the constructor and one from the replay after the reconnect; the
        // query then ran on the new session.
        Assert.Equal(2, Count("ProgramLogin([\"ana\"])"));
    }

    [Fact]
    public void AReplayedLoginAnsweredOneIsAComException()
    {
        // The refused login leaves this session's user as "ana", but after the drop the client
        // replays the "" login. The new session refuses it, and its error text becomes the
        // exception message.
        Assert.Equal(1, Login(""));
        DropConnection();
        object parameters = "p";
        COMException ex = Assert.Throws<COMException>(() => GetRecords("SELECT 2", ref parameters));
        Assert.Equal("Login refused: no user given", ex.Message);
    }

    [Fact]
    public void AsExecuteDoesNotReconnect()
    {
        DropConnection();
        object parameters = "p", ownerData = "od";
        Assert.Throws<COMException>(() => client.AS_Execute("dsUsuarios", "DELETE", ref parameters, ref ownerData));
        // No AS_Execute line at all means the client neither retried the call nor sent it to the
        // reopened host.
        Assert.DoesNotContain("AS_Execute", serverOut.ToString());
    }

    [Fact]
    public void DisposeClosesALiveChannelAndAbortsAFaultedOne()
    {
        client.Dispose();
        Assert.Throws<COMException>(() => client.BuscarFechaServidor());

        // Mono's WCF never faults a client channel on a dropped connection, so the test faults
        // it through Mono's own channel object.
        KNmKrkil faulted = new KNmKrkil();
        faulted.Set_Appserver("localhost", port.ToString());
        object proxy = typeof(KNmKrkil).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(faulted);
        // The field com holds a transparent proxy whose RealProxy keeps the channel in a
        // non-public field. Calling CommunicationObject's non-public Fault on that channel puts it
        // in the Faulted state.
        RealProxy real = RemotingServices.GetRealProxy(proxy);
        object channel = real.GetType().GetField("channel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(real);
        typeof(CommunicationObject).GetMethod("Fault", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(channel, null);
        faulted.Dispose();
        // A faulted channel cannot be closed normally, so the Closed state shows that Dispose
        // still ended it.
        Assert.Equal(CommunicationState.Closed, ((IClientChannel)proxy).State);
        new KNmKrkil().Dispose();
    }
}
