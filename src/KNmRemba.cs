/*
 * A COM-callable client that forwards its interface calls to a WCF service channel. It converts
 * COM variants such as DBNull into the object[] arrays the service contract takes, and turns
 * service errors into COMException for the COM caller. Set_Appserver builds the channel from a
 * server and service name and must run first; ProgramLogin then signs in and records its input. On
 * a communication or timeout failure, some members call InicializaServer, which rebuilds the
 * channel from the stored server and service, replays the recorded login and lets the member retry
 * its request once. Dispose closes or aborts the current channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;


namespace KNmRembaBD
{
    /// <summary>
    /// AutoDual makes the public members of the class callable from COM clients through a generated
    /// dual interface, and the ProgId is the name those clients create it by.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("BB52F5F9-215F-4A79-A354-CFD0E4735B71"), ProgId("KNmRembaBD.KNmRemba")]

    public class KNmRemba : IKNmRemba, Midas.IAppServer, System.IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver builds it. A member called before that fails with a
        /// NullReferenceException, which its general catch turns into a COMException carrying that
        /// type name. InicializaServer replaces this channel, so a retry runs on the new one.
        /// </summary>
        KNmRembaBD.ServiceReference.IPayrollServiceContract com = null;
        /// <summary>
        /// Last input passed to ProgramLogin, kept so InicializaServer can replay the same login
        /// after it rebuilds the channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Output of the login replayed by InicializaServer; a boxed int here means the replay
        /// never reached the service.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text of the replayed login, used as the message of the COMException
        /// InicializaServer throws when that login fails.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Server and service last given to Set_Appserver, reused by InicializaServer to build the
        /// replacement channel.
        /// </summary>
        private string g_servidor;
        private string g_servicio;

        /// <summary>
        /// Text sent to COM callers, after the exception's type name, when a member gives up on a
        /// communication or timeout failure without retrying.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region Contructor Clases
        public KNmRemba() { }
        #endregion


        #region Midas.IAppServer Miembros

        /// <summary>
        /// On a communication or timeout failure it rebuilds the channel and logs in again through
        /// InicializaServer, then repeats the call once. An exception from that second call leaves
        /// this method as it is, not wrapped in a COMException. A service fault or any other
        /// exception becomes a COMException with ErrorCount set to 0.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {

                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result goes back as DBNull.Value, which COM interop passes as a Null
                // variant rather than an Empty one.
                if (result == null) return System.DBNull.Value;
                return result;
            }
            catch (FaultException fex)
            {
                ErrorCount = 0;
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) return System.DBNull.Value;
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) return System.DBNull.Value;
                return result;
            }
            catch (Exception ex)
            {
                ErrorCount = 0;
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalises COM input before forwarding: a null CommandText becomes an empty string and
        /// Params becomes the object[] the contract takes. It then retries once after
        /// InicializaServer on a communication or timeout failure, as AS_ApplyUpdates does.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            if (CommandText == null) CommandText = "";
            // DBNull is first replaced by an empty string, so below it is wrapped as { "" }. A
            // single value such as 5 becomes { 5 }, and an array is passed through unchanged.
            if (Params is System.DBNull) Params = "";
            object[] Params_param;
            if (Params is object[] && (!(Params is System.DBNull)))
                Params_param = (object[])Params;
            else
                Params_param = new object[] { Params };
            try
            {
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_param, ref OwnerData);
                // The caller's Params is reset to an empty string after each successful call; the
                // array the service hands back through the ref argument stays in Params_param.
                Params = "";
                return ret;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_param, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_param, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Only communication failures are retried after InicializaServer; a timeout is reported to
        /// the caller with Message instead.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            // Declared outside the try so the retry in the CommunicationException handler can
            // reuse the converted array.
            object[] Data_param = null;
            try
            {
                // DBNull becomes { "" }. Any other value must already be an object[], or the cast
                // throws InvalidCastException and the general catch reports it with that type
                // name.
                if (!(Data is DBNull))
                    Data_param = (object[])Data;
                else
                    Data_param = new object[] { "" };
                return com.AS_DataRequest(ProviderName, Data_param);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Data_param);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same error handling as AS_DataRequest: it retries once after InicializaServer on a
        /// communication failure and reports a timeout with Message.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData goes to the service by reference and comes back, both on the first call and on
        /// the retry after a communication failure.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException timeoutEx)
            {

                throw new COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is sent exactly as it arrives, without the object[] conversion that AS_GetRecords
        /// and AS_DataRequest apply; errors are handled as in AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ members this never retries: a communication failure becomes a
        /// COMException with its own message, and a timeout one with Message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException communicationEx)
            {
                throw new COMException(communicationEx.Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        #region UTILITARIOS
        /// <summary>
        /// Returns the service result code; InicializaServer treats 1, or a login that never reached
        /// the service, as a failed login.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                
                // Stored before the cast, so this is the input InicializaServer replays on later
                // retries.
                g_data_in = p_data_in;
                object[] p_data_in_param = (object[])p_data_in;
                object[] retParam;
                int ret = com.ProgramLogin(p_data_in_param, out retParam, out p_txtError);
                p_data_out = retParam;
                return ret;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException communicationEx)
            {
                // Not thrown. The caller gets 0 as the result and a boxed 0 as the data, with the
                // exception text as the error.
                p_data_out = 0;
                p_txtError = communicationEx.Message;

                return 0;
            }
            catch (TimeoutException timeoutEx)
            {
                p_data_out = 0;
                p_txtError = timeoutEx.Message;
                return 0;
            }
            catch (Exception ex)
            {
                // Only the message is kept here, without the type name the other members put in
                // front of it.
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// It never retries: communication and timeout failures both become a COMException with
        /// Message. The input conversion runs before the try, so a value that is neither DBNull nor
        /// an object[] reaches COM as an unwrapped InvalidCastException.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] DataIn;

            if (pDataIN is DBNull)
                DataIn = new object[] { "" };
            else
                DataIn = (object[])pDataIN;
            try
            {
                object[] retParam;
                int ret = com.Generic(DataIn, out retParam);
                pDataOUT = retParam;
                return ret;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException communicationEx)
            {
                throw new COMException(communicationEx.GetType().FullName + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time. Failures are never retried; each is reported with
        /// its type name, two spaces, and Message or the exception text.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException communicationEx)
            {
                throw new COMException(communicationEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Same error handling as BuscarFechaServidor; the service call has nothing to return.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException communicationEx)
            {
                throw new COMException(communicationEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The program list must be an object[]. A DBNull or other value throws
                // InvalidCastException inside the try and comes back as a COMException.
                object[] ArrPrograma = (object[])pArrPrograma;
                object[] retParam;
                com.BuscarPathProgramaArreglo(ArrPrograma, pStParams, pStTipUsua, pStCodUsua, out retParam);
                pDataOUT = retParam;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException communicationEx)
            {
                throw new COMException(communicationEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Unlike Generic, a DBNull input is not converted here, so it fails this cast and
                // is reported as a COMException.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException communicationEx)
            {
                throw new COMException(communicationEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {

            try
            {
                // Same input rule as GenerarRMT: anything other than an object[] fails the cast
                // and is reported as a COMException.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException communicationEx)
            {
                throw new COMException(communicationEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        #endregion UTILITARIOS

        #region GENERALES

        /// <summary>
        /// Retries once after InicializaServer on either a communication or a timeout failure; an
        /// exception from that retry leaves the method unwrapped.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] DataIn;
            try
            {
                DataIn = (object[])pDataIN;
                object[] retParam;
                int ret = com.EjecutarSQL(DataIn, out retParam, out pStError);
                pDataOUT = retParam;
                return ret;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();


                object[] retParam;
                // The input is cast again because the assignment inside the try does not count as
                // definitely assigned in a catch block.
                DataIn = (object[])pDataIN;
                int ret = com.EjecutarSQL(DataIn, out retParam, out pStError);
                pDataOUT = retParam;
                return ret;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] retParam;
                DataIn = (object[])pDataIN;
                int ret = com.EjecutarSQL(DataIn, out retParam, out pStError);
                pDataOUT = retParam;
                return ret;

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// No retry: as in Generic, communication and timeout failures are reported with Message.
        /// </summary>
        public int ConsultaConcepto(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] DataIn = (object[])pDataIn;
                object[] retParam;
                int ret = com.ConsultaConcepto(DataIn, out retParam, out pStError);
                pDataOut = retParam;
                return ret;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException communicationEx)
            {
                throw new COMException(communicationEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion



        #region Funciones auxiliares

        /// <summary>
        /// Rebuilds the channel with the stored server and service, then repeats the last login on
        /// it. On success the caller retries its own request once on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_servicio);
            // A result of 1, or the 0 that ProgramLogin gives as its data when the login never
            // reached the service, is treated as a failed login and stops the retry with the
            // error text.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int) throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Must be called before any other member. It releases the previous channel, as Dispose
        /// does, before replacing it; one that a failed call left unable to close is aborted.
        /// </summary>
        public void Set_Appserver(string servidor, string servicio)
        {
            // Stored before the channel is built, so InicializaServer can rebuild it the same way
            // later.
            g_servidor = servidor;
            g_servicio = servicio;
            try
            {
                // On the first call com is still null, so Dispose has nothing to release.
                Dispose();
            }
            catch (Exception)
            {
                ((IClientChannel)com).Abort();
            }

            // Inicializa el canal usando el ServiceWrapper
            com = new KactusDiscovery.ServiceWrapper<KNmRembaBD.ServiceReference.IPayrollServiceContract>(servidor,servicio).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #endregion

        #region Dispose

        /// <summary>
        /// A faulted channel is aborted because Close on a faulted WCF channel throws; any other
        /// channel is closed normally. com keeps its reference afterwards, and Set_Appserver
        /// overwrites it.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
        #endregion
    }
}
