/*
 * Runs the KSoSeyde client against the in-process Servidor over net.tcp, so each call goes the
 * whole way: client, WCF channel, server, SQLite and back. The constructor opens a fresh server,
 * Ingresar logs in as admin, and Leer turns the byte[] packages back into DataTables. The tests
 * check return values and out data, the mapping of server faults and other errors to COMException,
 * and the client's replay of the login when the server has been restarted. Each test gets its own
 * database because Servidor.Abrir replaces the process-wide connection on every call.
 */
namespace KSoSeydeBD.Tests
{
    using System;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using AppServer;
    using Xunit;

    /// <summary>
    /// Each test opens the stand-in server on a free loopback port, with a fresh database, and
    /// goes through KSoSeyde as the desktop client does.
    /// </summary>
    public class KSoSeydeTests : IDisposable
    {
        /// <summary>
        /// Kept for the whole test so that Reiniciar can reopen the server on the port the client
        /// is already pointed at.
        /// </summary>
        private readonly int puerto;
        private ServiceHost host;

        public KSoSeydeTests()
        {
            // Port 0 makes the system choose a free loopback port, which is read back and released
            // so that Servidor.Abrir can bind it.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            this.puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            // Abrir also rebuilds the in-memory database from schema.sql, so rows changed by an
            // earlier test are gone.
            this.host = Servidor.Abrir(this.puerto);
        }

        public void Dispose()
        {
            // Abort instead of Close drops the open sessions at once rather than waiting for their
            // clients.
            this.host.Abort();
        }

        /// <summary>
        /// Only sets the address, with no login, so the server's Sesion check still refuses every
        /// member except ProgramLogin and BuscarFechaServidor.
        /// </summary>
        private KSoSeyde Conectar()
        {
            KSoSeyde cliente = new KSoSeyde();
            cliente.Set_Appserver("localhost", this.puerto.ToString());
            return cliente;
        }

        private KSoSeyde Ingresar()
        {
            KSoSeyde cliente = this.Conectar();
            object datos;
            string error;
            // The server returns 0 and stores the user in its per-session instance only when
            // USUARIOS has this pair.
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "admin", "kactus" }, out datos, out error));
            return cliente;
        }

        /// <summary>
        /// The new host has a new service instance per session and a new database, so the client's
        /// old session and its login are lost.
        /// </summary>
        private void Reiniciar()
        {
            this.host.Abort();
            this.host = Servidor.Abrir(this.puerto);
        }

        /// <summary>
        /// Reads the XML with its schema, the form the server's Paquete writes, so column names and
        /// types come back as well.
        /// </summary>
        private static DataTable Leer(object paquete)
        {
            DataTable tabla = new DataTable();
            tabla.ReadXml(new MemoryStream((byte[])paquete));
            return tabla;
        }

        /// <summary>
        /// Always PROGRAMAS with Count -1; the server trims rows only when Count is 0 or more, so
        /// every row comes back.
        /// </summary>
        private static DataTable Registros(KSoSeyde cliente, string sql, object parametros)
        {
            int filas;
            object propietario = null;
            // A null sql here reaches the server as the empty CommandText, which the server
            // answers with SELECT * FROM the provider;
            // NullAndDBNullInputsAreNormalisedBeforeSending relies on that.
            return Leer(cliente.AS_GetRecords("PROGRAMAS", -1, out filas, 0, sql, ref parametros, ref propietario));
        }

        private static object[] Sql(KSoSeyde cliente, params object[] entrada)
        {
            object salida;
            string error;
            // A negative status means the server caught an SQLite error, whose text becomes the
            // assertion message.
            Assert.True(cliente.EjecutarSQL(entrada, out salida, out error) >= 0, error);
            // For a query the single element is a package for Leer; for other statements the array
            // is empty.
            return (object[])salida;
        }

        [Fact]
        public void SetAppserverConnectsAndBuscarFechaServidorGivesTheServerClock()
        {
            DateTime fecha = this.Conectar().BuscarFechaServidor();
            // A minute either way leaves room for the round trip while still telling the server's
            // clock from a default DateTime.
            Assert.InRange(fecha, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ProgramLoginReturnsTheServerStatusAndData()
        {
            KSoSeyde cliente = this.Conectar();
            object datos;
            string error;
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "admin", "kactus" }, out datos, out error));
            Assert.Equal(new object[] { "Administrador" }, datos);
            // A wrong password gives status 1, and the server's text names the user that was
            // tried.
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "admin", "mala" }, out datos, out error));
            Assert.Contains("admin", error);
        }

        [Fact]
        public void AsGetRecordsSendsCommandTextAndParams()
        {
            // The one parameter is bound as @p0 on the server.
            DataTable tabla = Registros(this.Ingresar(), "SELECT ruta FROM PROGRAMAS WHERE programa = @p0", new object[] { "BI" });
            Assert.Equal(@"C:\Kactus\BI\Bienestar.exe", tabla.Rows.Cast<DataRow>().Single()[0]);
        }

        [Fact]
        public void AsApplyUpdatesSavesRowsAndReturnsDBNullWithoutErrors()
        {
            KSoSeyde cliente = this.Ingresar();
            object propietario = null;
            // AS_GetParams gives the provider's columns with no rows, so it serves as an empty
            // delta with the right schema.
            DataTable delta = Leer(cliente.AS_GetParams("PROGRAMAS", ref propietario));
            // Values follow the column order of PROGRAMAS: program code, then path.
            delta.Rows.Add("RH", @"C:\Kactus\RH\Personal.exe");
            MemoryStream paquete = new MemoryStream();
            delta.WriteXml(paquete, XmlWriteMode.WriteSchema);
            int errores;
            // The server answers null when no row failed, and the client hands that back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("PROGRAMAS", paquete.ToArray(), -1, out errores, ref propietario));
            Assert.Equal(0, errores);
            // The three starting rows plus RH; INSERT OR REPLACE would have kept three had RH
            // already existed.
            Assert.Equal(4, Registros(cliente, null, DBNull.Value).Rows.Count);
        }

        [Fact]
        public void AsGetProviderNamesAndAsGetParamsDescribeTheProviders()
        {
            KSoSeyde cliente = this.Ingresar();
            // The server lists the tables in sqlite_master by name and joins them with commas.
            Assert.Equal("PROGRAMAS,RMT,SALIDAS,USUARIOS", cliente.AS_GetProviderNames());
            object propietario = null;
            DataTable parametros = Leer(cliente.AS_GetParams("USUARIOS", ref propietario));
            Assert.Equal(new[] { "usuario", "clave", "nombre" }, parametros.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Empty(parametros.Rows);
        }

        [Fact]
        public void AsRowRequestAndAsDataRequestReturnTheMatchingRows()
        {
            KSoSeyde cliente = this.Ingresar();
            object propietario = null;
            // AS_RowRequest matches the row value against the provider's first column, here the
            // program code.
            Assert.Equal("BI", Leer(cliente.AS_RowRequest("PROGRAMAS", "BI", 0, ref propietario)).Rows.Cast<DataRow>().Single()[0]);
            DataTable filas = Leer(cliente.AS_DataRequest("PROGRAMAS", new object[] { "NM", "SE" }));
            // AS_DataRequest builds an IN list from the array, and the order of the rows is not
            // fixed, hence the OrderBy.
            Assert.Equal(new object[] { "NM", "SE" }, filas.Rows.Cast<DataRow>().Select(r => r[0]).OrderBy(p => p));
        }

        [Fact]
        public void AsExecuteRunsTheCommandWithItsParam()
        {
            KSoSeyde cliente = this.Ingresar();
            object parametro = "NM";
            object propietario = null;
            // One parameter object, not an array, is sent as @p0.
            cliente.AS_Execute("PROGRAMAS", "DELETE FROM PROGRAMAS WHERE programa = @p0", ref parametro, ref propietario);
            Assert.Equal(new object[] { "BI", "SE" }, Registros(cliente, "SELECT programa FROM PROGRAMAS ORDER BY programa", DBNull.Value).Rows.Cast<DataRow>().Select(r => r[0]));
        }

        [Fact]
        public void GenericReturnsTheStatusAndTheFirstRow()
        {
            object salida;
            // Generic returns the number of rows found and gives only the first row as its out
            // data.
            Assert.Equal(1, this.Ingresar().Generic(new object[] { "SELECT nombre, clave FROM USUARIOS WHERE usuario = @p0", "admin" }, out salida));
            Assert.Equal(new object[] { "Administrador", "kactus" }, salida);
        }

        [Fact]
        public void ActualizarSalidasRecordsTheExitWithTheAssignedCompany()
        {
            KSoSeyde cliente = this.Ingresar();
            // The company lives in the server's session instance, so it has to be set on the same
            // client before ActualizarSalidas.
            cliente.AsignaEmpresa(new object[] { "EMP01" });
            cliente.ActualizarSalidas("NM");
            // Read back with EjecutarSQL, whose single output element is the packaged result.
            DataTable salidas = Leer(Sql(cliente, "SELECT programa, usuario, empresa FROM SALIDAS").Single());
            Assert.Equal(new object[] { "NM", "admin", "EMP01" }, salidas.Rows.Cast<DataRow>().Single().ItemArray);
        }

        [Fact]
        public void BuscarPathProgramaArregloGivesOnePathForEachCode()
        {
            object rutas;
            this.Ingresar().BuscarPathProgramaArreglo(new object[] { "SE", "XX" }, "", "", "", out rutas);
            // A code with no PROGRAMAS row gives an empty path, so the output keeps one entry per
            // code, in input order.
            Assert.Equal(new object[] { @"C:\Kactus\SE\Seleccion.exe", "" }, rutas);
        }

        [Fact]
        public void GenerarRMTReturnsTheNumberOfTheStoredRmt()
        {
            KSoSeyde cliente = this.Ingresar();
            // The first RMT takes id 1 in the fresh database, so the second one is numbered 2.
            cliente.GenerarRMT(new object[] { "x" });
            int numero = cliente.GenerarRMT(new object[] { "NM", 7 });
            Assert.Equal(2, numero);
            // The server joins the inputs with "|", turning the integer 7 into text.
            Assert.Equal("NM|7", Leer(Sql(cliente, "SELECT datos FROM RMT WHERE id = @p0", numero).Single()).Rows[0][0]);
        }

        [Fact]
        public void EjecutarSQLReturnsRowsAffectedOrTheSqlError()
        {
            KSoSeyde cliente = this.Ingresar();
            object salida;
            string error;
            // An UPDATE has no result columns, so the status is the 3 rows affected and no package
            // is sent.
            Assert.Equal(3, cliente.EjecutarSQL(new object[] { "UPDATE PROGRAMAS SET ruta = @p0", "-" }, out salida, out error));
            Assert.Empty((object[])salida);
            // EjecutarSQL catches the SQLite error itself and answers -1 with the message, which
            // names the missing table.
            Assert.Equal(-1, cliente.EjecutarSQL(new object[] { "SELECT * FROM NADA" }, out salida, out error));
            Assert.Contains("NADA", error);
        }

        [Fact]
        public void ServerFaultsReachTheCallerAsComExceptionWithTheirMessage()
        {
            // Before any login every member but ProgramLogin and BuscarFechaServidor gets a fault
            // whose text names ProgramLogin.
            COMException antes = Assert.Throws<COMException>(() => this.Conectar().AS_GetProviderNames());
            Assert.Contains("ProgramLogin", antes.Message);
            object parametro = null;
            object propietario = null;
            // Here the SQLite error is wrapped in a FaultException on the server, so its text,
            // which names the table, reaches the client.
            COMException sql = Assert.Throws<COMException>(() => this.Ingresar().AS_Execute("PROGRAMAS", "DELETE FROM NADA", ref parametro, ref propietario));
            Assert.Contains("NADA", sql.Message);
        }

        [Fact]
        public void OtherErrorsJoinTheTypeNameToTheMessage()
        {
            object rutas;
            // A string is passed where the array of program codes is expected; the resulting cast
            // error surfaces with the exception's full type name at the start of the message.
            COMException e = Assert.Throws<COMException>(() => this.Ingresar().BuscarPathProgramaArreglo("NM", "", "", "", out rutas));
            Assert.StartsWith(typeof(InvalidCastException).FullName, e.Message);
        }

        [Fact]
        public void AfterAServerRestartTheLoginIsReplayedAndTheCallRepeated()
        {
            KSoSeyde cliente = this.Ingresar();
            // The first call after the restart meets a lost session; the client logs in again with
            // the saved credentials and repeats the call against the new database, which has the
            // starting three rows.
            this.Reiniciar();
            Assert.Equal(3, Registros(cliente, null, DBNull.Value).Rows.Count);
            this.Reiniciar();
            object salida;
            string error;
            // The same replay works for EjecutarSQL after a second restart; the UPDATE touches all
            // three starting rows.
            Assert.Equal(3, cliente.EjecutarSQL(new object[] { "UPDATE PROGRAMAS SET ruta = ''" }, out salida, out error));
        }

        [Fact]
        public void ARefusedReplayRaisesTheServerText()
        {
            KSoSeyde cliente = this.Ingresar();
            // The new user exists only in this database, which Reiniciar discards.
            Sql(cliente, "INSERT INTO USUARIOS VALUES (@p0, @p1, @p2)", "nuevo", "clave", "Nuevo");
            object datos;
            string error;
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "nuevo", "clave" }, out datos, out error));
            this.Reiniciar();
            // The replayed login is refused by the new server, and its text, which names the user,
            // becomes the exception's message.
            COMException e = Assert.Throws<COMException>(() => Registros(cliente, null, DBNull.Value));
            Assert.Contains("nuevo", e.Message);
        }

        [Fact]
        public void ProgramLoginAfterTheServerHasGoneReturnsZeroWithTheMessage()
        {
            KSoSeyde cliente = this.Ingresar();
            this.host.Abort();
            object datos;
            string error;
            // With the host gone the status is 0 and the failure is reported only through the
            // error text.
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "admin", "kactus" }, out datos, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void NullAndDBNullInputsAreNormalisedBeforeSending()
        {
            KSoSeyde cliente = this.Ingresar();
            Assert.Equal(3, Registros(cliente, null, DBNull.Value).Rows.Count);
            object salida;
            // DBNull in place of the input array gives no rows and an empty output array, not an
            // error.
            Assert.Equal(0, cliente.Generic(DBNull.Value, out salida));
            Assert.Empty((object[])salida);
            // DBNull as the list of keys gives an empty result set instead of a fault.
            Assert.Empty(Leer(cliente.AS_DataRequest("PROGRAMAS", DBNull.Value)).Rows);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            KSoSeyde cliente = this.Ingresar();
            cliente.Dispose();
            // After Dispose any call on the client throws COMException.
            Assert.Throws<COMException>(() => cliente.AsignaEmpresa(new object[] { "EMP01" }));
        }
    }
}
