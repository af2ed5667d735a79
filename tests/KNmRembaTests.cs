/*
 * Exercises KNmRemba through the same calls a COM client makes, against a PayrollServer process
 * that the shared ServicioPrueba fixture runs under mono and whose output lines the tests search.
 * Most tests log in through Conectar with their own user name, so their log lines can be told
 * apart. Rows and the company live per session on the server, while the one process serves the
 * whole class. Errors are expected to reach the caller as COMException carrying the server's text.
 * One test kills and restarts the process to check that KNmRemba logs in again and repeats the
 * call.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmRembaBD.Tests
{
    /// <summary>
    /// One test per job of KNmRemba, called as the COM client calls it, over the real channel to
    /// the stand-in payroll service; then the rules and error paths the jobs rest on.
    /// </summary>
    public class KNmRembaTests : IClassFixture<ServicioPrueba>
    {
        /// <summary>
        /// This is the path part of the net.tcp address; it equals the server's default service
        /// name, which the fixture relies on because it starts the process with only a port.
        /// </summary>
        private const string Servicio = "KNmRembaWCF";
        private readonly ServicioPrueba servicio;

        public KNmRembaTests(ServicioPrueba servicio)
        {
            this.servicio = servicio;
        }

        /// <summary>
        /// A rejected login fails the test right here; the server returns 0 for any non-empty user
        /// and password, so the fixed password "clave" always passes.
        /// </summary>
        private KNmRemba Conectar(string usuario)
        {
            KNmRemba remba = new KNmRemba();
            remba.Set_Appserver(servicio.Servidor, Servicio);
            object datos;
            string error;
            Assert.Equal(0, remba.ProgramLogin(new object[] { usuario, "clave" }, out datos, out error));
            return remba;
        }

        #region Un test por trabajo

        [Fact]
        public void SetAppserver_AbreElCanalAlServicio()
        {
            using KNmRemba remba = new KNmRemba();
            // With no Set_Appserver yet there is no channel, and the call is expected to throw
            // COMException.
            Assert.Throws<COMException>(() => remba.BuscarFechaServidor());
            remba.Set_Appserver(servicio.Servidor, Servicio);
            object datos;
            string error;
            remba.ProgramLogin(new object[] { "canal", "clave" }, out datos, out error);
            // The server logs the user and company before the call runs, so both are empty on a
            // ProgramLogin line; finding this line proves the request reached the process.
            Assert.NotNull(servicio.Linea("ProgramLogin usuario= empresa= pDataIN={\"canal\", \"clave\"}"));
        }

        [Fact]
        public void ProgramLogin_DevuelveCodigoYDatosDelServicio()
        {
            using KNmRemba remba = new KNmRemba();
            remba.Set_Appserver(servicio.Servidor, Servicio);
            object datos;
            string error;
            Assert.Equal(0, remba.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            // On success the server returns the user name as the only element of pDataOUT and an
            // empty error text.
            Assert.Equal(new object[] { "ana" }, datos);
            Assert.Equal("", error);
        }

        [Fact]
        public void ASGetRecords_DevuelveLasFilasYSuNumero()
        {
            using KNmRemba remba = Conectar("registros");
            object owner = null;
            int errores, recs;
            remba.AS_ApplyUpdates("Empleados", new object[] { "Ana", "Luis" }, 0, out errores, ref owner);
            object parametros = new object[] { "p" };
            // Count 1 takes only the first of the two rows stored just before, {"Ana", "Luis"}
            // giving {"Ana"}; RecsOut is the length of what came back, 1.
            Assert.Equal(new object[] { "Ana" }, remba.AS_GetRecords("Empleados", 1, out recs, 0, "", ref parametros, ref owner));
            Assert.Equal(1, recs);
        }

        [Fact]
        public void ASApplyUpdates_DevuelveDBNullYErrorCount()
        {
            using KNmRemba remba = Conectar("aplicar");
            object owner = null;
            int errores;
            // The server returns null here, and the test expects the client to hand DBNull.Value
            // to its caller instead.
            Assert.Equal(DBNull.Value, remba.AS_ApplyUpdates("Nomina", new object[] { 1, 2 }, 0, out errores, ref owner));
            Assert.Equal(0, errores);
            // The Delta elements appear as {1, 2} without quotes, because the server's log quotes
            // only strings.
            Assert.NotNull(servicio.Linea("AS_ApplyUpdates usuario=aplicar empresa= ProviderName=\"Nomina\" Delta={1, 2}"));
        }

        [Fact]
        public void ASExecute_LlegaAlServicioOFallaConSuTexto()
        {
            using KNmRemba remba = Conectar("ejecutar");
            object parametros = null, owner = null;
            remba.AS_Execute("Nomina", "CERRAR", ref parametros, ref owner);
            Assert.NotNull(servicio.Linea("AS_Execute usuario=ejecutar empresa= ProviderName=\"Nomina\" CommandText=\"CERRAR\""));
            // The server throws on an empty CommandText and sends the message back as a fault; the
            // client is expected to raise it as COMException with the same text.
            Assert.Equal("Comando vacio", Assert.Throws<COMException>(() => remba.AS_Execute("Nomina", "", ref parametros, ref owner)).Message);
        }

        [Fact]
        public void ASGetProviderNamesYASGetParams_DevuelvenNombresYParametros()
        {
            using KNmRemba remba = Conectar("proveedores");
            object owner = null;
            int errores;
            remba.AS_ApplyUpdates("Cargos", new object[] { "A", "B" }, 0, out errores, ref owner);
            // Only providers that hold rows are named, so this session, which stored rows only
            // under Cargos, lists just that one.
            Assert.Equal(new object[] { "Cargos" }, remba.AS_GetProviderNames());
            // AS_GetParams answers {ProviderName, row count}, and the two rows A and B give 2.
            Assert.Equal(new object[] { "Cargos", 2 }, remba.AS_GetParams("Cargos", ref owner));
        }

        [Fact]
        public void ASDataRequestYASRowRequest_DevuelvenLaRespuesta()
        {
            using KNmRemba remba = Conectar("peticiones");
            object owner = null;
            // The server echoes Data and Row back unchanged.
            Assert.Equal(new object[] { "a", 1 }, remba.AS_DataRequest("Nomina", new object[] { "a", 1 }));
            Assert.Equal("fila", remba.AS_RowRequest("Nomina", "fila", 0, ref owner));
        }

        [Fact]
        public void Generic_DevuelveCodigoYSalida()
        {
            using KNmRemba remba = Conectar("generico");
            object salida;
            // Generic's code is the input length, so two elements give 2, and the input comes back
            // as the output.
            Assert.Equal(2, remba.Generic(new object[] { "x", 5 }, out salida));
            Assert.Equal(new object[] { "x", 5 }, salida);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServicio()
        {
            using KNmRemba remba = Conectar("fecha");
            // The window of one minute on each side allows for the time the call takes, since the
            // server answers with its own DateTime.Now.
            Assert.InRange(remba.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_RegistraElProgramaDelUsuario()
        {
            using KNmRemba remba = Conectar("salidas");
            remba.ActualizarSalidas("NM001");
            // ActualizarSalidas does nothing on the server, so its log line, carrying this
            // session's user, is the only sign that the call arrived.
            Assert.NotNull(servicio.Linea("ActualizarSalidas usuario=salidas empresa= pStCodProg=\"NM001\""));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveUnaRutaPorPrograma()
        {
            using KNmRemba remba = Conectar("rutas");
            object rutas;
            remba.BuscarPathProgramaArreglo(new object[] { "NM01", "NM02" }, "-a", "A", "rutas", out rutas);
            // Each program name becomes the name + ".exe " + the params string; the user type and
            // code are not used by the server.
            Assert.Equal(new object[] { "NM01.exe -a", "NM02.exe -a" }, rutas);
        }

        [Fact]
        public void GenerarRMT_DevuelveElCodigoDelServicio()
        {
            using KNmRemba remba = Conectar("rmt");
            // The server returns the element count, so three elements give 3.
            Assert.Equal(3, remba.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa_LasLlamadasSiguientesUsanEsaEmpresa()
        {
            using KNmRemba remba = Conectar("empresa");
            remba.AsignaEmpresa(new object[] { "07" });
            object datos;
            string error;
            remba.ConsultaConcepto(new object[] { "SUELDO" }, out datos, out error);
            // ConsultaConcepto answers {concept, session company}, so index 1 shows the company
            // that AsignaEmpresa set earlier in the same session.
            Assert.Equal("07", ((object[])datos)[1]);
        }

        [Fact]
        public void EjecutarSQL_DevuelveCodigoFilasYError()
        {
            using KNmRemba remba = Conectar("sql");
            object filas;
            string error;
            Assert.Equal(0, remba.EjecutarSQL(new object[] { "SELECT 1" }, out filas, out error));
            Assert.Equal(new object[] { "SELECT 1" }, filas);
            // An empty statement gives code 1 and the error text, with pDataOUT left null.
            Assert.Equal(1, remba.EjecutarSQL(new object[] { "" }, out filas, out error));
            Assert.Equal("Sentencia vacia", error);
        }

        [Fact]
        public void ConsultaConcepto_DevuelveCodigoDatosYError()
        {
            using KNmRemba remba = Conectar("concepto");
            object datos;
            string error;
            Assert.Equal(0, remba.ConsultaConcepto(new object[] { "SUELDO" }, out datos, out error));
            Assert.Equal("SUELDO", ((object[])datos)[0]);
            Assert.Equal("", error);
        }

        [Fact]
        public void InicializaServer_ReconectaYRepiteLaLlamadaTrasUnaCaida()
        {
            using KNmRemba remba = Conectar("reconexion");
            object owner = null, parametros = DBNull.Value, filas;
            int errores, recs;
            string error;
            remba.AS_ApplyUpdates("Empleados", new object[] { "Ana" }, 0, out errores, ref owner);
            // Killing the process drops the channel and all session state. Iniciar starts the
            // process again on the same port, because the fixture fixes Puerto once, and clears
            // the saved output lines.
            servicio.Detener();
            servicio.Iniciar();
            // KNmRemba is expected to log in again with the user and password it kept, then repeat
            // EjecutarSQL; the ProgramLogin line found below can only come from the new process,
            // because Iniciar cleared the old lines.
            Assert.Equal(0, remba.EjecutarSQL(new object[] { "SELECT 2" }, out filas, out error));
            Assert.Equal(new object[] { "SELECT 2" }, filas);
            Assert.NotNull(servicio.Linea("ProgramLogin usuario= empresa= pDataIN={\"reconexion\", \"clave\"}"));
            servicio.Detener();
            servicio.Iniciar();
            // The second restart checks that reconnection works again. The new session has no rows
            // under Empleados, so the Ana row sent before the first restart is gone and an empty
            // array is expected.
            Assert.Equal(new object[0], remba.AS_GetRecords("Empleados", -1, out recs, 0, "", ref parametros, ref owner));
            Assert.NotNull(servicio.Linea("ProgramLogin usuario= empresa= pDataIN={\"reconexion\", \"clave\"}"));
        }

        [Fact]
        public void Errores_LleganAlClienteComoCOMException()
        {
            using KNmRemba remba = new KNmRemba();
            remba.Set_Appserver(servicio.Servidor, Servicio);
            // Without a login, the server throws "Sesion no iniciada" for any operation except
            // ProgramLogin.
            Assert.Equal("Sesion no iniciada", Assert.Throws<COMException>(() => remba.GenerarRMT(new object[0])).Message);
            // PuertoLibre stops its listener before returning, so nothing answers on that port.
            remba.Set_Appserver("127.0.0.1:" + ServicioPrueba.PuertoLibre(), Servicio);
            object salida;
            COMException ex = Assert.Throws<COMException>(() => remba.Generic(new object[0], out salida));
            Assert.StartsWith("System.ServiceModel.", ex.Message);
            // The connection failure is expected as a message that starts with a
            // System.ServiceModel name and ends with the fixed re-login text.
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KNmRemba remba = Conectar("cierre");
            remba.Dispose();
            // After Dispose the channel is closed, and any further call must throw COMException.
            Assert.Throws<COMException>(() => remba.BuscarFechaServidor());
        }

        #endregion

        #region Reglas y errores

        [Fact]
        public void ProgramLogin_RechazadoDaUnoEInalcanzableDaCero()
        {
            using KNmRemba remba = new KNmRemba();
            remba.Set_Appserver(servicio.Servidor, Servicio);
            object datos;
            string error;
            // An empty password makes the server answer 1 with "Usuario o clave invalidos".
            Assert.Equal(1, remba.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
            Assert.Equal("Usuario o clave invalidos", error);
            remba.Set_Appserver("127.0.0.1:" + ServicioPrueba.PuertoLibre(), Servicio);
            // An unreachable server is expected to give code 0 with a non-empty error instead of
            // an exception, unlike the rejected login above, which gives 1.
            Assert.Equal(0, remba.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void ASGetRecords_ParamsEscalarODBNullLleganComoArreglo()
        {
            using KNmRemba remba = Conectar("params");
            object owner = null, parametros = 5;
            int recs;
            remba.AS_GetRecords("Escalar", 0, out recs, 0, null, ref parametros, ref owner);
            // After the call, the client is expected to hand back an empty string in Params.
            Assert.Equal("", parametros);
            // The scalar 5 arrives as the array {5}. A null logs as nothing in the server's Texto,
            // so the quoted empty CommandText shows that the client sent "" in place of null.
            Assert.NotNull(servicio.Linea("ProviderName=\"Escalar\" Count=0 Options=0 CommandText=\"\" Params={5}"));
            parametros = DBNull.Value;
            remba.AS_GetRecords("Nulo", 0, out recs, 0, null, ref parametros, ref owner);
            // A DBNull.Value Params arrives as the one-element array {""}.
            Assert.NotNull(servicio.Linea("ProviderName=\"Nulo\" Count=0 Options=0 CommandText=\"\" Params={\"\"}"));
        }

        [Fact]
        public void GenericYASDataRequest_DBNullVaComoArregloVacioYOtroValorFalla()
        {
            using KNmRemba remba = Conectar("dbnull");
            object salida;
            // DBNull.Value reaches the server as {""}, whose length 1 is Generic's code, and the
            // same array is echoed back.
            Assert.Equal(1, remba.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, salida);
            Assert.Equal(new object[] { "" }, remba.AS_DataRequest("Nomina", DBNull.Value));
            // A plain string where an array is expected makes the call fail as COMException.
            Assert.Throws<COMException>(() => remba.AS_DataRequest("Nomina", "texto"));
        }

        #endregion
    }
}
