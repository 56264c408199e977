/*
 * Runs every KGnaniv2 call through a real net.tcp round trip to a server hosted in the test
 * process. The constructor finds a free loopback port, and Dispose aborts the host. Conectar logs
 * in and checks the result, so a test can start either signed in or refused. Reiniciar reopens the
 * host on the same port, which drops each session and its login. The server keeps rows and
 * received values in static fields, so tests read them directly, and they assert only on provider
 * names they write themselves or expect to be empty.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KGnaniv2BD;
using Xunit;

namespace KGnaniv2BD.Tests
{
    /// <summary>
    /// Drives KGnaniv2 as the desktop client does, against the stand-in application server hosted
    /// in this process on a loopback port of its own for each test.
    /// </summary>
    public class KGnaniv2Tests : IDisposable
    {
        /// <summary>
        /// The text the tests expect in the COMException message when calls are made while no host
        /// is listening.
        /// </summary>
        private const string Inactividad = "El tiempo de inactividad ha sido superado";
        private readonly string puerto;
        private ServiceHost host;

        public KGnaniv2Tests()
        {
            // Binding to port 0 lets the system choose a free port. Stopping the listener releases
            // that port so the service host can bind it.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            host = Program.Iniciar("127.0.0.1", puerto);
        }

        public void Dispose()
        {
            // Abort tears the host down at once. WCF's Close would instead wait for open sessions
            // to end.
            host.Abort();
        }

        private void Reiniciar()
        {
            // Each session's login lives in its own server instance, so after this a client's old
            // channel has no logged-in session. The static provider rows survive.
            host.Abort();
            host = Program.Iniciar("127.0.0.1", puerto);
        }

        private KGnaniv2 Conectar(string clave, int esperado)
        {
            KGnaniv2 servidor = new KGnaniv2();
            servidor.Set_Appserver("127.0.0.1", puerto);
            object salida;
            string error;
            // The user is always "ana". An empty password makes the server return 1.
            Assert.Equal(esperado, servidor.ProgramLogin(new object[] { "ana", clave }, out salida, out error));
            return servidor;
        }

        [Fact]
        public void ProgramLogin_AceptaYRechaza()
        {
            KGnaniv2 servidor = new KGnaniv2();
            servidor.Set_Appserver("127.0.0.1", puerto);
            object salida;
            string error;
            Assert.Equal(0, servidor.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
            Assert.Equal(new object[] { "ana" }, salida);
            // A second login on the same client with an empty password is refused with 1 and a
            // "denegado" message.
            Assert.Equal(1, servidor.ProgramLogin(new object[] { "ana", "" }, out salida, out error));
            Assert.Contains("denegado", error);
        }

        [Fact]
        public void Proveedor_EscribeYLeeFilas()
        {
            KGnaniv2 servidor = Conectar("clave", 0);
            int errores;
            object owner = null;
            object filas = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
            // The server returns null here, and the test expects the client to hand that back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, servidor.AS_ApplyUpdates("Lectura", filas, 0, out errores, ref owner));
            Assert.Equal(0, errores);

            int leidas;
            object parametros = DBNull.Value;
            // Count 1 makes the server take only the first row, so one row comes back and RecsOut
            // is 1.
            object rta = servidor.AS_GetRecords("Lectura", 1, out leidas, 0, null, ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { 1, "Ana" } }, rta);
            Assert.Equal(1, leidas);
            // A null CommandText and DBNull Params are expected to reach the server as "" and { ""
            // }, and the ref Params comes back as "".
            Assert.Equal(new object[] { "", new object[] { "" } }, ServidorAplicaciones.Consulta);
            Assert.Equal("", parametros);

            parametros = new object[] { "x" };
            // With Count -1 the server takes int.MaxValue rows, so both rows written above come
            // back.
            rta = servidor.AS_GetRecords("Lectura", -1, out leidas, 0, "select", ref parametros, ref owner);
            Assert.Equal(filas, rta);
            Assert.Equal(2, leidas);
            Assert.Equal(new object[] { "select", new object[] { "x" } }, ServidorAplicaciones.Consulta);
            // The names come as one comma-joined string of providers that have rows. Contains is
            // used because other tests add providers to the same static store.
            Assert.Contains("Lectura", ((string)servidor.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void Proveedor_PeticionesLleganAlServidor()
        {
            KGnaniv2 servidor = Conectar("clave", 0);
            // DBNull Data is expected to arrive as { "" }, the same as DBNull Params in
            // AS_GetRecords.
            Assert.Equal(new object[] { "P", new object[] { "" } }, servidor.AS_DataRequest("P", DBNull.Value));
            Assert.Equal(new object[] { "P", new object[] { 5 } }, servidor.AS_DataRequest("P", new object[] { 5 }));
            object owner = "o";
            Assert.Equal(new object[] { "P", "fila", 3, "o" }, servidor.AS_RowRequest("P", "fila", 3, ref owner));
            Assert.Equal(new object[] { "P", "o" }, servidor.AS_GetParams("P", ref owner));
            // The server replaces Params through ref with an array holding the provider, the
            // command and the old value 7.
            object parametros = 7;
            servidor.AS_Execute("P", "update", ref parametros, ref owner);
            Assert.Equal(new object[] { "P", "update", 7 }, parametros);
        }

        [Fact]
        public void Generic_EnviaYDevuelveValores()
        {
            KGnaniv2 servidor = Conectar("clave", 0);
            object salida;
            object entrada = new object[] { "a", new object[] { 1, 2 } };
            // Generic returns the length of what it received: entrada has 2 items, so the result
            // is 2.
            Assert.Equal(2, servidor.Generic(entrada, out salida));
            Assert.Equal(entrada, salida);
            // DBNull is sent as { "" }, whose length is 1.
            Assert.Equal(1, servidor.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, salida);
        }

        [Fact]
        public void LlamadasPropiasDelServidor()
        {
            KGnaniv2 servidor = Conectar("clave", 0);
            // Client and server share this process and clock. Duration makes the difference
            // absolute, so skew in either direction counts.
            Assert.True((DateTime.Now - servidor.BuscarFechaServidor()).Duration() < TimeSpan.FromMinutes(1));
            servidor.ActualizarSalidas("PRG01");
            Assert.Equal("PRG01", ServidorAplicaciones.Salidas);
            object salida;
            servidor.BuscarPathProgramaArreglo(new object[] { "p" }, "par", "T", "U1", out salida);
            Assert.Equal(new object[] { new object[] { "p" }, "par", "T", "U1" }, salida);
            Assert.Equal(3, servidor.GenerarRMT(new object[] { 1, 2, 3 }));
            servidor.AsignaEmpresa(new object[] { "E1" });
            Assert.Equal(new object[] { "E1" }, ServidorAplicaciones.Empresa);
        }

        [Fact]
        public void EjecutarSQL_ResultadoYSentenciaVacia()
        {
            KGnaniv2 servidor = Conectar("clave", 0);
            object salida;
            string error;
            Assert.Equal(0, servidor.EjecutarSQL(new object[] { "select 1" }, out salida, out error));
            Assert.Equal(new object[] { "select 1" }, salida);
            Assert.Equal(1, servidor.EjecutarSQL(new object[] { "" }, out salida, out error));
            Assert.Contains("vacía", error);
        }

        [Fact]
        public void Reconexion_RepiteElLoginYLaLlamada()
        {
            KGnaniv2 servidor = Conectar("clave", 0);
            // Reads the channel held in the non-public field com, so the test can check its state
            // after the reconnection.
            IClientChannel anterior = (IClientChannel)typeof(KGnaniv2).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(servidor);
            // After the restart, the first call on the old channel fails. The test expects the
            // client to log in again on a new channel and repeat the call, which gives an empty
            // array because Vacio has no rows.
            Reiniciar();
            int leidas;
            object parametros = DBNull.Value;
            object owner = null;
            Assert.Equal(new object[0], servidor.AS_GetRecords("Vacio", -1, out leidas, 0, "", ref parametros, ref owner));
            Assert.Equal(CommunicationState.Closed, anterior.State);
            // A second restart checks that reconnection works more than once on the same client.
            Reiniciar();
            object salida;
            string error;
            Assert.Equal(0, servidor.EjecutarSQL(new object[] { "select 1" }, out salida, out error));
        }

        [Fact]
        public void Reconexion_LoginRechazadoLanzaCOMException()
        {
            // The login is refused, so the reconnection after the restart repeats a refused login,
            // and the test expects its "denegado" text in a COMException.
            KGnaniv2 servidor = Conectar("", 1);
            Reiniciar();
            object salida;
            string error;
            COMException exc = Assert.Throws<COMException>(() => servidor.EjecutarSQL(new object[] { "select 1" }, out salida, out error));
            Assert.Contains("denegado", exc.Message);
        }

        [Fact]
        public void Errores_LleganComoCOMException()
        {
            KGnaniv2 servidor = Conectar("", 1);
            object salida;
            string error;
            // Without a restart, the session that is not logged in makes the server throw a fault,
            // which is expected to reach the caller as a COMException carrying the server's
            // message.
            Assert.Contains("iniciar sesión", Assert.Throws<COMException>(() => servidor.Generic(DBNull.Value, out salida)).Message);

            // Under Mono only the first call on a lost channel fails as a CommunicationException,
            // so each member gets a client of its own.
            Action<KGnaniv2>[] llamadas =
            {
                s => s.Generic(DBNull.Value, out salida),
                s => s.BuscarFechaServidor(),
                s => s.ActualizarSalidas("PRG01"),
                s => s.BuscarPathProgramaArreglo(new object[0], "", "", "", out salida),
                s => s.GenerarRMT(new object[0]),
                s => s.AsignaEmpresa(new object[0]),
            };
            // One logged-in client for each call, plus two more for AS_Execute and ProgramLogin.
            // The int array only sets the count.
            KGnaniv2[] clientes = Array.ConvertAll(new int[llamadas.Length + 2], i => Conectar("clave", 0));
            // The host is not reopened, so the reconnection attempt also fails.
            host.Abort();
            for (int i = 0; i < llamadas.Length; i++)
            {
                // Assert.Throws runs the lambda at once, so i still has this iteration's value.
                Assert.Contains(Inactividad, Assert.Throws<COMException>(() => llamadas[i](clientes[i])).Message);
            }
            object parametros = null;
            Assert.Throws<COMException>(() => clientes[llamadas.Length].AS_Execute("P", "", ref parametros, ref parametros));
            // The test expects ProgramLogin not to throw on a lost server: it returns 0 and puts
            // the failure into the error text.
            Assert.Equal(0, clientes[llamadas.Length + 1].ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KGnaniv2 servidor = Conectar("clave", 0);
            // Once the client is disposed, any call is expected to fail as a COMException.
            servidor.Dispose();
            object salida;
            Assert.Throws<COMException>(() => servidor.Generic(DBNull.Value, out salida));
        }
    }
}
