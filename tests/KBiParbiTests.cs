/*
 * Runs KBiParbi against the in-process KBiParbiServer. Each test instance picks a free loopback
 * port, opens a host on it and points a new client at it, and disposes both afterwards. Where the
 * server demands a session, tests log in first through Ingresar. They then check what each call
 * returns, how server faults and DBNull arguments reach the caller, and that a dropped connection
 * is followed by a new login. The server's static fields and dictionaries outlive each host, so
 * their contents carry over from test to test.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading.Tasks;
using Xunit;

namespace KBiParbiBD.Tests
{
    public class KBiParbiTests : IDisposable
    {
        // Each test has its own host: Mono's net.tcp listener takes no new connection while a connected
        // client has sent nothing yet, as the client of a test that fails before its first call.
        private readonly int puerto = PuertoLibre();
        /// <summary>
        /// Not readonly because ConexionCaida_IngresaDeNuevoYReintenta replaces the host, and
        /// Dispose must close whichever host is current.
        /// </summary>
        private ServiceHost host;
        private readonly KBiParbi kbi = new KBiParbi();

        /// <summary>
        /// Field initializers run before this body, so puerto already holds the chosen port when
        /// the host opens on it.
        /// </summary>
        public KBiParbiTests()
        {
            host = KBiParbiServer.Program.Abrir(puerto);
            kbi.Set_Appserver("localhost", puerto.ToString());
        }

        public void Dispose()
        {
            kbi.Dispose();
            host.Close();
        }

        /// <summary>
        /// Binding port 0 makes the OS assign a free port, which is read back from LocalEndpoint;
        /// the listener is then stopped so the host can bind that port.
        /// </summary>
        private static int PuertoLibre()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int libre = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return libre;
        }

        /// <summary>
        /// The server keeps the user in its per-session instance, so every call that runs
        /// ValidarSesion needs this login on the same channel first.
        /// </summary>
        private void Ingresar()
        {
            object dataOut;
            string error;
            Assert.Equal(1, kbi.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
        }

        [Fact]
        public void ProgramLogin_IngresaConUsuarioYRechazaUsuarioVacio()
        {
            object dataOut;
            string error;
            // An empty user fails the server's IsNullOrEmpty check, which gives 0 plus the error
            // text and leaves the session without a login.
            Assert.Equal(0, kbi.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Debe indicar un usuario", error);
            Assert.Equal(1, kbi.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
        }

        [Fact]
        public async Task Set_Appserver_DeNuevoCierraElCanalAnterior()
        {
            // The constructor's channel has sent nothing; left open, it holds off the new connection.
            kbi.Set_Appserver("localhost", puerto.ToString());
            // The login runs on its own task and is raced against 20 seconds, so a connection that
            // is held off fails the test instead of hanging it.
            Task ingreso = Task.Run(() => Ingresar());
            Assert.Same(ingreso, await Task.WhenAny(ingreso, Task.Delay(TimeSpan.FromSeconds(20))));
            // Awaiting the finished task rethrows any assertion failure from Ingresar.
            await ingreso;
        }

        [Fact]
        public void ProgramLogin_SinArregloDaCOMException()
        {
            object dataOut;
            string error;
            // A bare string where an array is expected must be rejected as a COMException.
            Assert.Throws<COMException>(() => kbi.ProgramLogin("ana", out dataOut, out error));
        }

        [Fact]
        public void AS_ApplyUpdates_GuardaYAS_GetRecordsDevuelve()
        {
            Ingresar();
            int errores, registros;
            object owner = null, parametros = DBNull.Value;
            // The server stores Delta under the provider name and returns null, which the test
            // expects to reach the caller as DBNull.Value.
            Assert.Equal(DBNull.Value, kbi.AS_ApplyUpdates("clientes", "delta", -1, out errores, ref owner));
            Assert.Equal("delta", kbi.AS_GetRecords("clientes", -1, out registros, 0, null, ref parametros, ref owner));
            Assert.Equal(1, registros);
            // A DBNull Params is expected back as an empty string.
            Assert.Equal("", parametros);
            // Contains rather than Equal, because the server's data dictionary is static and may
            // still hold providers stored by other tests.
            Assert.Contains("clientes", ((string)kbi.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void ErroresDelServidor_LleganComoCOMExceptionConSuMensaje()
        {
            int registros;
            object owner = null, parametros = DBNull.Value;
            // Before any login, ValidarSesion faults; the client must surface the fault as a
            // COMException carrying the same message.
            COMException antes = Assert.Throws<COMException>(() => kbi.BuscarFechaServidor());
            Assert.Equal("Debe ingresar al sistema antes de realizar esta operación", antes.Message);
            Ingresar();
            // No test stores data under "vacio", so TryGetValue fails and the server faults with
            // the provider name in the text.
            COMException sinDatos = Assert.Throws<COMException>(() => kbi.AS_GetRecords("vacio", -1, out registros, 0, null, ref parametros, ref owner));
            Assert.Equal("El proveedor vacio no tiene datos", sinDatos.Message);
        }

        [Fact]
        public void AS_Execute_GuardaLosParametrosQueDevuelveAS_GetParams()
        {
            Ingresar();
            object owner = null, parametros = "p1";
            // AS_Execute stores Params in the server's static parametros under "pedidos", which
            // AS_GetParams then reads back.
            kbi.AS_Execute("pedidos", "UPDATE", ref parametros, ref owner);
            Assert.Equal("p1", kbi.AS_GetParams("pedidos", ref owner));
        }

        [Fact]
        public void AS_RowRequestYAS_DataRequest()
        {
            Ingresar();
            object owner = null;
            Assert.Equal("fila", kbi.AS_RowRequest("clientes", "fila", 1, ref owner));
            Assert.Equal("a,b", kbi.AS_DataRequest("clientes", new object[] { "a", "b" }));
            // The server joins the received values with commas, so {"a","b"} gives "a,b"; DBNull
            // is expected to give an empty string.
            Assert.Equal("", kbi.AS_DataRequest("clientes", DBNull.Value));
        }

        [Fact]
        public void Generic_ConDBNullYConArreglo()
        {
            Ingresar();
            object dataOut;
            // The server echoes its input and returns its length, so DBNull is expected to arrive
            // as a one-element array holding an empty string.
            Assert.Equal(1, kbi.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
            Assert.Equal(2, kbi.Generic(new object[] { "a", 3 }, out dataOut));
            Assert.Equal(new object[] { "a", 3 }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            Ingresar();
            // The server returns its own DateTime.Now on the same machine; a minute either way
            // allows for call delay.
            Assert.InRange(kbi.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasYAsignaEmpresa_LleganAlServidor()
        {
            Ingresar();
            kbi.ActualizarSalidas("NM001");
            kbi.AsignaEmpresa(new object[] { "420" });
            // The host runs in the test process, so the server's static fields can be read
            // directly.
            Assert.Equal("NM001", KBiParbiServer.KBiParbiWCF.CodigoPrograma);
            Assert.Equal("420", KBiParbiServer.KBiParbiWCF.Empresa);
        }

        [Fact]
        public void BuscarPathProgramaArregloYGenerarRMT()
        {
            Ingresar();
            object dataOut;
            kbi.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "C:\\Kactus", "U", "ana", out dataOut);
            // The server prefixes each entry with pStParams and a backslash: "C:\\Kactus" + "\\" +
            // "NM001".
            Assert.Equal(new object[] { "C:\\Kactus\\NM001", "C:\\Kactus\\NM002" }, (object[])dataOut);
            Assert.Equal(3, kbi.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_Ejecuta()
        {
            Ingresar();
            object dataOut;
            string error;
            // A non-empty first element passes the server's check, so the call returns 1 and
            // pDataOUT echoes the input.
            Assert.Equal(1, kbi.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])dataOut);
        }

        [Fact]
        public void ConexionCaida_IngresaDeNuevoYReintenta()
        {
            Ingresar();
            // Ingresos is static and grows by one on each successful login.
            int ingresos = KBiParbiServer.KBiParbiWCF.Ingresos;
            host.Close();
            host = KBiParbiServer.Program.Abrir(puerto);
            object dataOut;
            string error;
            Assert.Equal(1, kbi.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            // A new host on the same port has no session, so the call can only succeed after the
            // client logs in again; exactly one extra login proves a single reconnect.
            Assert.Equal(ingresos + 1, KBiParbiServer.KBiParbiWCF.Ingresos);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Ingresar();
            kbi.Dispose();
            // Once disposed, the client must fail its calls with a COMException.
            Assert.Throws<COMException>(() => kbi.BuscarFechaServidor());
        }
    }
}
