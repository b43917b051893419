/*
 * Tests the client bridge end to end against the test service, which is started in process on a
 * free loopback port. AppServerBridgeTests shares one server per class through its fixture, while
 * each test logs in a fresh bridge as ana and disposes it afterwards. SesionPerdidaTests starts
 * its own host and restarts it to drop the session. All hosts in the process work on one SQLite
 * database, so each test creates its table once under its own name (t_sql, t_prov, t_rec), and
 * bitacora rows pile up across tests.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

// Mono's System.Configuration, read by every ServiceHost and ChannelFactory, is not thread-safe.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ClientBridge.Tests
{
    /// <summary>
    /// Servidor de prueba (stubs/AppServer) en un puerto libre de localhost.
    /// </summary>
    public class Servidor : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so Iniciar already receives the
        /// chosen port.
        /// </summary>
        public readonly int Puerto = PuertoLibre();
        public ServiceHost Host;

        public Servidor()
        {
            Host = AppServer.AppServer.Iniciar(Puerto, "ana:secreta");
        }

        /// <summary>
        /// Binding to port 0 lets the system pick an unused port. The listener is stopped at once
        /// so that ServiceHost can bind the same number.
        /// </summary>
        public static int PuertoLibre()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int puerto = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return puerto;
        }

        /// <summary>
        /// The ProgramLogin result is ignored, so a wrong clave still returns a bridge, only one
        /// without a session. The default clave matches the fixture user ana:secreta.
        /// </summary>
        public static AppServerBridge Conectar(int puerto, string clave = "secreta")
        {
            AppServerBridge bridge = new AppServerBridge();
            bridge.Set_Appserver("localhost:" + puerto, "KNmRpsuiWCF");
            object dataout;
            string txtError;
            bridge.ProgramLogin(new object[] { "PRUEBA", "ana", clave, "", "" }, out dataout, out txtError);
            return bridge;
        }

        /// <summary>
        /// Builds the same layout as the example: SQL at index 2, values from index 4. It asserts
        /// return code 0 and hands back the first output element, which the tests read as a row
        /// count for inserts and as XML text for selects.
        /// </summary>
        public static object Sql(AppServerBridge bridge, string sql, params object[] valores)
        {
            object[] datain = new object[4 + valores.Length];
            datain[2] = sql;
            valores.CopyTo(datain, 4);
            object dataout;
            string txtError;
            Assert.Equal(0, bridge.EjecutarSQL(datain, out dataout, out txtError));
            return ((object[])dataout)[0];
        }

        public void Dispose()
        {
            Host.Close();
        }
    }

    /// <summary>
    /// xUnit builds a new instance for each test but one Servidor for the whole class. The
    /// constructor therefore opens a new logged-in bridge per test, and Dispose closes it.
    /// </summary>
    public class AppServerBridgeTests : IClassFixture<Servidor>, IDisposable
    {
        readonly Servidor servidor;
        readonly AppServerBridge bridge;
        object ownerData;

        public AppServerBridgeTests(Servidor servidor)
        {
            this.servidor = servidor;
            bridge = Servidor.Conectar(servidor.Puerto);
        }

        public void Dispose()
        {
            bridge.Dispose();
        }

        [Fact]
        public void SetAppserverYProgramLogin_ClaveErradaRetornaUnoYSinSesionLasLlamadasFallan_ClaveCorrectaRetornaCero()
        {
            // Mono's net.tcp listener can stall when two sessions are open at once: close the
            // test's own session first.
            bridge.Dispose();
            AppServerBridge otro = new AppServerBridge();
            otro.Set_Appserver("localhost:" + servidor.Puerto, "KNmRpsuiWCF");
            object dataout;
            string txtError;
            // A wrong password is expected to come back as code 1 with the server's message, not
            // as an exception.
            Assert.Equal(1, otro.ProgramLogin(new object[] { "PRUEBA", "ana", "mala", "", "" }, out dataout, out txtError));
            Assert.Equal("Usuario o clave incorrectos", txtError);
            // Without a session, the server's fault text is expected to reach the caller as the
            // message of a COMException.
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => otro.BuscarFechaServidor()).Message);
            // The same bridge can still log in after a failed attempt, and element 1 of the output
            // then holds the server date.
            Assert.Equal(0, otro.ProgramLogin(new object[] { "PRUEBA", "ana", "secreta", "", "" }, out dataout, out txtError));
            Assert.IsType<DateTime>(((object[])dataout)[1]);
            otro.Dispose();
        }

        [Fact]
        public void BuscarFechaServidor_RetornaLaFechaDelServidor()
        {
            // The one-minute window on each side absorbs the time taken by the call itself.
            Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void EjecutarSQL_ConParametros_RetornaFilasOCuenta()
        {
            // CREATE TABLE has no "if not exists" here, so the name t_sql must not be used by any
            // other test sharing the database.
            Servidor.Sql(bridge, "create table t_sql (codigo integer, nombre text)");
            // Convert.ToInt64 makes the check independent of the integer type the count arrives
            // as. Two inserted rows give 2.
            Assert.Equal(2L, Convert.ToInt64(Servidor.Sql(bridge, "insert into t_sql values (?, ?), (?, ?)", 1, "uno", 2, "dos")));
            // The parameter 1 leaves only the row with codigo 2, so "dos" appears and "uno" does
            // not.
            string xml = (string)Servidor.Sql(bridge, "select nombre from t_sql where codigo > ?", 1);
            Assert.Contains("<nombre>dos</nombre>", xml);
            Assert.DoesNotContain("uno", xml);
        }

        [Fact]
        public void EjecutarSQL_Errores_RetornanCodigoOComException()
        {
            object dataout;
            string txtError;
            // A SQL syntax error is expected as return code 1 with the SQLite message in txtError.
            Assert.Equal(1, bridge.EjecutarSQL(new object[] { "", 0, "selec 1", "" }, out dataout, out txtError));
            Assert.Contains("syntax error", txtError);
            // A bare string instead of an object[] is expected to fail differently: a COMException
            // whose message names InvalidCastException.
            Assert.Contains("System.InvalidCastException", Assert.Throws<COMException>(() => bridge.EjecutarSQL("select 1", out dataout, out txtError)).Message);
        }

        [Fact]
        public void Generic_RetornaLosParametros()
        {
            object dataout;
            // The output drops the first input element in favour of 0 and echoes the rest:
            // {"PROC","a",5} gives {0,"a",5}.
            Assert.Equal(0, bridge.Generic(new object[] { "PROC", "a", 5 }, out dataout));
            Assert.Equal(new object[] { 0, "a", 5 }, (object[])dataout);
        }

        [Fact]
        public void GenericYAS_DataRequest_EnvianDBNullComoVacio()
        {
            object dataout;
            // DBNull.Value is expected to travel as no data. Generic returns only the leading 0,
            // and AS_DataRequest joins nothing into "".
            Assert.Equal(0, bridge.Generic(DBNull.Value, out dataout));
            Assert.Equal(new object[] { 0 }, (object[])dataout);
            Assert.Equal("", bridge.AS_DataRequest("p", DBNull.Value));
        }

        [Fact]
        public void ActualizarSalidasGenerarRMTYAsignaEmpresa_QuedanEnBitacora()
        {
            bridge.ActualizarSalidas("SAL1");
            Assert.Equal(0, bridge.GenerarRMT(new object[] { "RMT1", 7 }));
            bridge.AsignaEmpresa(new object[] { "EMP1" });
            // These three calls write one bitacora row each, holding the operation and its values
            // joined by commas. GenerarRMT with {"RMT1",7} therefore yields "GenerarRMT:RMT1,7".
            string xml = (string)Servidor.Sql(bridge, "select operacion || ':' || valores as v from bitacora where login = ?", "ana");
            Assert.Contains("<v>ActualizarSalidas:SAL1</v>", xml);
            Assert.Contains("<v>GenerarRMT:RMT1,7</v>", xml);
            Assert.Contains("<v>AsignaEmpresa:EMP1</v>", xml);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_AgregaParametrosAlPath()
        {
            object dataout;
            // Element 2 of the program array is the path. The parameters "-x" are appended after a
            // space.
            bridge.BuscarPathProgramaArreglo(new object[] { "P1", "Programa", "/bin/prog", "0", 1 }, "-x", "A", "ana", out dataout);
            Assert.Equal("/bin/prog -x", ((object[])dataout)[2]);
        }

        [Fact]
        public void AS_ExecuteGetProviderNamesYGetParams_CreanYDescribenElProvider()
        {
            // With null parameters the statement runs without bindings. The single value "uno"
            // then fills the one placeholder of the insert.
            object parametros = null;
            bridge.AS_Execute("", "create table t_prov (codigo integer primary key, nombre text)", ref parametros, ref ownerData);
            parametros = "uno";
            bridge.AS_Execute("", "insert into t_prov (nombre) values (?)", ref parametros, ref ownerData);
            Assert.Contains("t_prov", ((string)bridge.AS_GetProviderNames()).Split(','));
            // AS_GetParams is expected to list the provider's column names joined by commas.
            Assert.Equal("codigo,nombre", bridge.AS_GetParams("t_prov", ref ownerData));
            Assert.Contains("<nombre>uno</nombre>", (string)Servidor.Sql(bridge, "select * from t_prov"));
        }

        [Fact]
        public void AS_GetRecordsYAS_ApplyUpdates_LeenYEscribenFilas()
        {
            Servidor.Sql(bridge, "create table t_rec (codigo integer primary key, nombre text)");
            Servidor.Sql(bridge, "insert into t_rec values (?, ?), (?, ?)", 1, "uno", 2, "dos");
            int recsOut;
            object parametros = new object[] { 2 };
            // The parameter 2 selects only the row with codigo 2, so recsOut is 1. After the call
            // parametros is expected to read "".
            string delta = (string)bridge.AS_GetRecords("t_rec", -1, out recsOut, 0, "select * from t_rec where codigo = ?", ref parametros, ref ownerData);
            Assert.Equal(1, recsOut);
            Assert.Equal("", parametros);

            int errores;
            // The returned XML carries its schema, so it can go straight back as a delta. With no
            // failed rows, ApplyUpdates is expected to give DBNull.Value and zero errors.
            Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("t_rec", delta.Replace(">dos<", ">DOS<"), -1, out errores, ref ownerData));
            Assert.Equal(0, errores);
            parametros = DBNull.Value;
            // A null command text with DBNull parameters is expected to return the whole table:
            // both rows, including the updated "DOS".
            Assert.Contains("<nombre>DOS</nombre>", (string)bridge.AS_GetRecords("t_rec", -1, out recsOut, 0, null, ref parametros, ref ownerData));
            Assert.Equal(2, recsOut);
        }

        [Fact]
        public void AS_RowRequest_RetornaLaFila()
        {
            Assert.Equal("fila", bridge.AS_RowRequest("p", "fila", 1, ref ownerData));
        }

        [Fact]
        public void AS_DataRequest_EnviaLosValores()
        {
            // The two values come back joined by a comma.
            Assert.Equal("a,b", bridge.AS_DataRequest("p", new object[] { "a", "b" }));
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            // After Dispose every call is expected to throw a COMException. The class Dispose then
            // disposes the same bridge a second time.
            bridge.Dispose();
            Assert.Throws<COMException>(() => bridge.BuscarFechaServidor());
        }
    }

    public class SesionPerdidaTests
    {
        [Fact]
        public void SesionPerdida_EjecutarSQLReconectaYAS_GetProviderNamesNo()
        {
            // This test uses its own host and port, apart from the fixture, because it closes and
            // reopens the server.
            int puerto = Servidor.PuertoLibre();
            ServiceHost host = AppServer.AppServer.Iniciar(puerto, "ana:secreta");
            AppServerBridge bridge = Servidor.Conectar(puerto);
            try
            {
                // Restarting the host drops the bridge's session. EjecutarSQL is still expected to
                // succeed, with "select ? as n" and 7 returning <n>7</n>.
                host.Close();
                host = AppServer.AppServer.Iniciar(puerto, "ana:secreta");
                Assert.Contains("<n>7</n>", (string)Servidor.Sql(bridge, "select ? as n", 7));
                host.Close();
                host = AppServer.AppServer.Iniciar(puerto, "ana:secreta");
                // After a second restart AS_GetProviderNames is expected to fail. Its message is
                // the exception type name followed directly by the timeout text.
                COMException ex = Assert.Throws<COMException>(() => bridge.AS_GetProviderNames());
                Assert.Equal("System.TimeoutException" + "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
            }
            finally
            {
                // Closes whichever host is current, so the port is released even when an assertion
                // fails.
                host.Close();
            }
        }
    }
}
