/*
 * Runs KNmRnoce against the in-process application server over real net.tcp. The constructor opens
 * a host on a port free at that moment, and each test logs in through Ingresar and then calls
 * KNmRnoce as the legacy client would. Rows are prepared and checked through EjecutarSQL, using
 * the Sql helper. Reabrir restarts the host to drop the client's session. Ocupar holds the
 * server's database lock so a call times out after the server has taken it. Together they check
 * results, COM error conversion, reconnection, changes that are not repeated, and Dispose.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;

using AppServer;

using Xunit;

namespace KNmRnoceBD.Tests
{
    /// <summary>
    /// Each test opens the stand-in application server on a free loopback port and goes through
    /// KNmRnoce as the legacy client does: Set_Appserver, ProgramLogin, then the call.
    /// </summary>
    public class KNmRnoceTests : IDisposable
    {
        private const string Servicio = "KNmRnoceWCF";
        private readonly string direccion;
        private ServiceHost host;
        private readonly KNmRnoce cliente = new KNmRnoce();
        /// <summary>
        /// Passed by ref as OwnerData in every provider call; it starts as an empty string.
        /// </summary>
        private object owner = "";

        public KNmRnoceTests()
        {
            // Binding to port 0 lets the system pick a free port. The listener is stopped at once,
            // so the host can bind the same port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            direccion = "localhost:" + ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = Servidor.Abrir(direccion, Servicio);
            // Set_Appserver only tells the client where the host is; each test still has to log in
            // before any call that needs a session.
            cliente.Set_Appserver(direccion, Servicio);
        }

        public void Dispose()
        {
            // Abort ends the host without waiting for open sessions to close.
            host.Abort();
        }

        private void Ingresar()
        {
            object salida;
            string error;
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana" }, out salida, out error));
        }

        private object[] Sql(params object[] entrada)
        {
            object salida;
            string error;
            Assert.Equal(0, cliente.EjecutarSQL(entrada, out salida, out error));
            return (object[])salida;
        }

        /// <summary>
        /// The new host has none of the old sessions, so the server forgets the logged-in user. Its
        /// SQLite connection is static, so tables and rows survive the restart.
        /// </summary>
        private void Reabrir()
        {
            host.Abort();
            host = Servidor.Abrir(direccion, Servicio);
        }

        [Fact]
        public void ProgramLogin_devuelve_0_con_usuario_y_1_con_el_error_del_servidor_sin_el()
        {
            object salida;
            string error;
            // An empty user name gives 1, and the server's message comes back in the error output.
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "" }, out salida, out error));
            Assert.Equal("Usuario no informado", error);
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana" }, out salida, out error));
            Assert.Equal(new object[] { "ana" }, salida);
        }

        [Fact]
        public void AS_ApplyUpdates_y_AS_GetRecords_escriben_y_leen_filas()
        {
            Ingresar();
            Sql("CREATE TABLE filas (id, nombre)");
            int errores;
            object retorno = cliente.AS_ApplyUpdates("filas", new object[] { new object[] { 1, "a" }, new object[] { 2, "b" }, new object[] { 3, "c" } }, -1, out errores, ref owner);
            // The server returns null when no row fails, and the client hands that back as DBNull.
            Assert.Equal(DBNull.Value, retorno);
            Assert.Equal(0, errores);

            int recs;
            object parametros = DBNull.Value;
            // A Count of 2 limits the read to two of the three rows. SQLite gives integers back as
            // long, so 1 returns as 1L. A DBNull passed as Params comes back as an empty string.
            object[] filas = (object[])cliente.AS_GetRecords("filas", 2, out recs, 0, null, ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { 1L, "a" }, new object[] { 2L, "b" } }, filas);
            Assert.Equal(2, recs);
            Assert.Equal("", parametros);

            parametros = new object[] { 2 };
            // A Count of -1 reads every row. With @p1 bound to 2, only the row with id 3 matches.
            filas = (object[])cliente.AS_GetRecords("filas", -1, out recs, 0, "SELECT nombre FROM filas WHERE id > @p1", ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { "c" } }, filas);
        }

        [Fact]
        public void Las_llamadas_de_proveedor_llegan_al_servidor()
        {
            Ingresar();
            Sql("CREATE TABLE proveedor (id, nombre)");
            Sql("INSERT INTO proveedor VALUES (1, 'a'), (2, 'b')");
            // Provider names arrive as one comma-separated string, so the test splits it before
            // looking for the table.
            Assert.Contains("proveedor", ((string)cliente.AS_GetProviderNames()).Split(','));
            Assert.Equal(new object[] { "id", "nombre" }, cliente.AS_GetParams("proveedor", ref owner));
            // The row is looked up by its first column, id, so the key 2 selects the row (2, "b").
            Assert.Equal(new object[] { 2L, "b" }, cliente.AS_RowRequest("proveedor", new object[] { 2 }, 0, ref owner));
            // DBNull sent as Data comes back as a one-element array holding an empty string.
            Assert.Equal(new object[] { "" }, cliente.AS_DataRequest("proveedor", DBNull.Value));

            object parametros = new object[] { "z", 1 };
            cliente.AS_Execute("proveedor", "UPDATE proveedor SET nombre = @p1 WHERE id = @p2", ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { "z" } }, Sql("SELECT nombre FROM proveedor WHERE id = @p1", 1));
        }

        [Fact]
        public void EjecutarSQL_devuelve_filas_y_1_con_el_texto_de_SQLite()
        {
            Ingresar();
            // @p1 is 2 and @p2 is "x", so the only row is (3L, "x").
            Assert.Equal(new object[] { new object[] { 3L, "x" } }, Sql("SELECT @p1 + 1, @p2", 2, "x"));

            object salida;
            string error;
            // An SQL error does not throw: it returns 1 with SQLite's own message.
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "SELECT * FROM no_existe" }, out salida, out error));
            Assert.Contains("no such table: no_existe", error);
        }

        [Fact]
        public void Las_llamadas_de_sesion_usan_el_usuario_y_la_empresa()
        {
            Ingresar();
            object salida;
            // DBNull as input reaches the server as one empty string, so the count is 1. The
            // company is still null because AsignaEmpresa has not been called yet.
            Assert.Equal(1, cliente.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "ana", null, "" }, salida);

            cliente.AsignaEmpresa(new object[] { "EMP01" });
            Assert.Equal(2, cliente.Generic(new object[] { "x", 5 }, out salida));
            Assert.Equal(new object[] { "ana", "EMP01", "x", 5 }, salida);

            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            cliente.ActualizarSalidas("SAL01");
            Assert.Equal(new object[] { new object[] { "ana" } }, Sql("SELECT usuario FROM salidas WHERE programa = @p1", "SAL01"));

            Sql("INSERT INTO programas VALUES (@p1, @p2)", "RUT01", "/opt/rut01");
            // A program code with no row in programas gives null in its slot.
            cliente.BuscarPathProgramaArreglo(new object[] { "RUT01", "NADA" }, "", "U", "ana", out salida);
            Assert.Equal(new object[] { "/opt/rut01", null }, salida);

            Assert.Equal(3, cliente.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void Los_errores_llegan_como_COMException()
        {
            object salida;
            // Before any login, the server's fault reaches the caller as a COMException that keeps
            // the server's text.
            COMException sinIngreso = Assert.Throws<COMException>(() => cliente.GenerarRMT(new object[0]));
            Assert.Contains("No hay un usuario conectado", sinIngreso.Message);

            string error;
            // A plain string instead of an array for the login data also surfaces as a
            // COMException.
            Assert.Throws<COMException>(() => cliente.ProgramLogin("ana", out salida, out error));
        }

        [Fact]
        public void Tras_perder_la_conexion_se_reconecta_y_repite_el_ingreso()
        {
            Ingresar();
            Sql("CREATE TABLE reconexion (id)");

            Reabrir();
            int recs;
            object parametros = DBNull.Value;
            // The call succeeds on the new host, so the client must have reconnected and logged in
            // again. The table still exists because the database outlived the restart.
            Assert.Empty((object[])cliente.AS_GetRecords("reconexion", -1, out recs, 0, null, ref parametros, ref owner));

            // Mono reports the lost connection as a timeout: the delta is not sent again, but the
            // session is rebuilt for the next call.
            Reabrir();
            int errores;
            Assert.Throws<COMException>(() => cliente.AS_ApplyUpdates("reconexion", new object[] { new object[] { 7 } }, -1, out errores, ref owner));
            // The empty table shows the delta that failed on the timeout was not applied.
            Assert.Empty(Sql("SELECT id FROM reconexion"));

            Reabrir();
            object salida;
            // After a restart, Generic too fails with the timeout message instead of succeeding.
            COMException perdida = Assert.Throws<COMException>(() => cliente.Generic(new object[0], out salida));
            Assert.Contains("El tiempo de inactividad ha sido superado", perdida.Message);
        }

        /// <summary>
        /// Holds the stand-in's database for two seconds, so a call made meanwhile on a channel
        /// with a one-second timeout times out after the server has taken it.
        /// </summary>
        private Thread Ocupar()
        {
            ((IContextChannel)typeof(KNmRnoce).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cliente)).OperationTimeout = TimeSpan.FromSeconds(1);
            // The line above sets a one-second timeout through KNmRnoce's private field com. The
            // server's static lock is then taken on another thread. The test waits on tomado, so
            // Ocupar returns only once that lock is surely held.
            object bloqueo = typeof(Servidor).GetField("bloqueo", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            ManualResetEvent tomado = new ManualResetEvent(false);
            Thread ocupado = new Thread(() => { lock (bloqueo) { tomado.Set(); Thread.Sleep(2000); } });
            ocupado.Start();
            tomado.WaitOne();
            return ocupado;
        }

        [Fact]
        public void Tras_un_tiempo_de_espera_los_cambios_no_se_repiten()
        {
            Ingresar();
            Sql("CREATE TABLE espera (id)");

            Thread ocupado = Ocupar();
            int errores;
            // The server blocks on the lock for about two seconds, so the client gives up after
            // one second while the insert is still pending on the server.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => cliente.AS_ApplyUpdates("espera", new object[] { new object[] { 1 } }, -1, out errores, ref owner)).Message);
            // Once the thread ends, the lock is free and the server can finish the insert it was
            // already holding.
            ocupado.Join();

            ocupado = Ocupar();
            object salida;
            string error;
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "INSERT INTO espera VALUES (2)" }, out salida, out error)).Message);
            ocupado.Join();
            // Rows 1 and 2 each appear exactly once: both changes were applied by the server, and
            // neither was repeated by the client after its timeout.
            Assert.Equal(new object[] { new object[] { 1L }, new object[] { 2L } }, Sql("SELECT id FROM espera ORDER BY id"));
        }

        [Fact]
        public void Dispose_cierra_el_canal()
        {
            Ingresar();
            cliente.Dispose();
            object salida;
            // After Dispose, a call fails with a COMException whose message names
            // ObjectDisposedException.
            COMException cerrado = Assert.Throws<COMException>(() => cliente.Generic(new object[0], out salida));
            Assert.Contains("ObjectDisposedException", cerrado.Message);
        }
    }
}
