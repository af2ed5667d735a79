// Stand-in for the remote payroll application server behind IPayrollServiceContract, which cannot
// be had here. It serves the project's own contract over net.tcp, keeps each session's user,
// company and rows per provider in memory, and answers from the caller's input.
// Run with Mono: mono PayrollServer.exe PORT [SERVICE]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmRembaBD.ServiceReference;

namespace PayrollServer
{
    /// <summary>
    /// The host's one operation. Mono's WCF ignores ServiceKnownType, so every request is read and
    /// every reply written here, with serializers that know object[].
    /// </summary>
    [ServiceContract(Namespace = Programa.Ns, SessionMode = SessionMode.Required)]
    public interface IEnrutador
    {
        [OperationContract(Action = "*", ReplyAction = "*")]
        Message Procesar(Message peticion);
    }

    /// <summary>
    /// One instance per session: routes each message to the same-named contract method.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class ServicioNomina : IEnrutador, IPayrollServiceContract
    {
        #region Estado de la sesion
        private string usuario;
        private string empresa;
        private readonly Dictionary<string, List<object>> filas = new Dictionary<string, List<object>>();
        #endregion

        #region Mensajes

        /// <summary>
        /// Reads the operation's wrapper element, logs the call, invokes the method and writes its
        /// result and out and ref parameters; an exception goes back as a fault with its message.
        /// </summary>
        public Message Procesar(Message peticion)
        {
            string accion = peticion.Headers.Action;
            try
            {
                string operacion = accion.Substring(accion.LastIndexOf('/') + 1);
                MethodInfo metodo = typeof(IPayrollServiceContract).GetMethod(operacion);
                ParameterInfo[] parametros = metodo.GetParameters();
                object[] argumentos = new object[parametros.Length];
                XmlDictionaryReader lector = peticion.GetReaderAtBodyContents();
                lector.ReadStartElement(operacion, Programa.Ns);
                while (lector.IsStartElement())
                {
                    ParameterInfo parametro = parametros.First(p => p.Name == lector.LocalName);
                    argumentos[parametro.Position] = Serializador(Tipo(parametro), parametro.Name).ReadObject(lector, false);
                }
                Console.WriteLine(operacion + " usuario=" + usuario + " empresa=" + empresa
                    + string.Concat(parametros.Where(p => !p.IsOut).Select(p => " " + p.Name + "=" + Texto(argumentos[p.Position]))));
                Console.Out.Flush();
                if (operacion != "ProgramLogin" && usuario == null) throw new InvalidOperationException("Sesion no iniciada");
                object resultado = metodo.Invoke(this, argumentos);
                return Message.CreateMessage(peticion.Version, accion + "Response", new Respuesta(metodo, resultado, argumentos));
            }
            catch (Exception ex)
            {
                // Mono sends no reply for an exception thrown here, so the fault is written by hand.
                string texto = (ex is TargetInvocationException ? ex.InnerException : ex).Message;
                MessageFault falla = MessageFault.CreateFault(FaultCode.CreateSenderFaultCode(null), texto);
                return Message.CreateMessage(peticion.Version, falla, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
        }

        /// <summary>
        /// Writes the reply body: the OpResponse wrapper, OpResult, then the out and ref parameters.
        /// </summary>
        private class Respuesta : BodyWriter
        {
            private readonly MethodInfo metodo;
            private readonly object resultado;
            private readonly object[] argumentos;

            public Respuesta(MethodInfo metodo, object resultado, object[] argumentos) : base(true)
            {
                this.metodo = metodo;
                this.resultado = resultado;
                this.argumentos = argumentos;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter escritor)
            {
                escritor.WriteStartElement(metodo.Name + "Response", Programa.Ns);
                if (metodo.ReturnType != typeof(void))
                    Serializador(metodo.ReturnType, metodo.Name + "Result").WriteObject(escritor, resultado);
                foreach (ParameterInfo parametro in metodo.GetParameters().Where(p => p.ParameterType.IsByRef))
                    Serializador(Tipo(parametro), parametro.Name).WriteObject(escritor, argumentos[parametro.Position]);
                escritor.WriteEndElement();
            }
        }

        private static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo, nombre, Programa.Ns, new[] { typeof(object[]) });
        }

        private static Type Tipo(ParameterInfo parametro)
        {
            return parametro.ParameterType.IsByRef ? parametro.ParameterType.GetElementType() : parametro.ParameterType;
        }

        /// <summary>
        /// A value for the log line: arrays element by element, strings in quotes.
        /// </summary>
        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            if (arreglo != null) return "{" + string.Join(", ", arreglo.Select(Texto)) + "}";
            return valor is string ? "\"" + valor + "\"" : Convert.ToString(valor);
        }

        #endregion

        #region Funciones auxiliares

        private static string Elemento(object[] datos, int indice)
        {
            return datos != null && datos.Length > indice ? Convert.ToString(datos[indice]) : "";
        }

        private List<object> Filas(string proveedor)
        {
            if (!filas.ContainsKey(proveedor)) filas[proveedor] = new List<object>();
            return filas[proveedor];
        }

        #endregion

        #region Midas.IAppServer

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Filas(ProviderName).AddRange(Delta as object[] ?? new[] { Delta });
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] registros = Count >= 0 ? Filas(ProviderName).Take(Count).ToArray() : Filas(ProviderName).ToArray();
            RecsOut = registros.Length;
            return registros;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public object AS_GetProviderNames()
        {
            return filas.Where(f => f.Value.Count > 0).Select(f => (object)f.Key).ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return new object[] { ProviderName, Filas(ProviderName).Count };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            if (string.IsNullOrEmpty(CommandText)) throw new InvalidOperationException("Comando vacio");
        }

        #endregion

        #region Utilitarios

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "Usuario o clave invalidos";
            if (Elemento(pDataIN, 0) == "" || Elemento(pDataIN, 1) == "") return 1;
            usuario = Elemento(pDataIN, 0);
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = Elemento(pDataIN, 0);
        }

        #endregion

        #region Generales

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "Sentencia vacia";
            if (Elemento(pDataIN, 0) == "") return 1;
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public int ConsultaConcepto(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            pDataOut = new object[] { Elemento(pDataIn, 0), empresa };
            pStError = "";
            return 0;
        }

        #endregion
    }

    /// <summary>
    /// Hosts the service at net.tcp://127.0.0.1:PORT/SERVICE until the process is stopped.
    /// </summary>
    public static class Programa
    {
        public const string Ns = "http://kactus";

        public static void Main(string[] args)
        {
            Uri direccion = new Uri("net.tcp://127.0.0.1:" + args[0] + "/" + (args.Length > 1 ? args[1] : "KNmRembaWCF"));
            ServiceHost host = new ServiceHost(typeof(ServicioNomina), direccion);
            host.AddServiceEndpoint(typeof(IEnrutador), new NetTcpBinding(SecurityMode.None), "");
            host.Open();
            Console.WriteLine("Escuchando en " + direccion);
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
