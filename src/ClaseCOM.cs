/*
 * Exposes a remote gateway service to COM clients, both through the Midas IAppServer provider
 * interface and through the custom IKBiRgrup interface. Every method forwards to the WCF channel
 * held in com after reshaping COM variants, such as DBNull or a single value, into the object[]
 * arrays the service contract expects. Service and transport exceptions are turned into
 * COMException so COM callers see an error HRESULT. Set_Appserver must run first to create the
 * channel, and ProgramLogin records its input so InicializaServer can rebuild the channel and log
 * in again. Several methods then retry their call once after a CommunicationException, and Dispose
 * closes or aborts the channel.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KBiRgrupBD.ServiceReference;

namespace KBiRgrupBD
{
    /// <summary>
    /// COM-visible contract with a fixed GUID; as a dual interface its member order sets the vtable
    /// slots that early-bound clients call, so reordering or inserting members changes what those
    /// clients reach.
    /// </summary>
    [ComVisible(true), Guid("80CBA39B-D70E-470F-81FC-F55E788B4A18")]
    public interface IKBiRgrup
    {

        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
    /// <summary>
    /// AutoDual also publishes the class's own members to COM, and the ProgId lets late-bound
    /// clients create the object by name.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("B2F1152A-F763-4407-8B26-88FDED9B6442"), ProgId("KBiRgrupBD.KBiRgrup")]
    public class KBiRgrup : IKBiRgrup, Midas.IAppServer, IDisposable
    {
        #region Manejo de AppServer
        /// <summary>
        /// Appended after the exception type name when a call times out or loses the connection,
        /// telling the user to log in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Channel proxy to the gateway; it stays null until Set_Appserver runs and is replaced on
        /// every later call to it.
        /// </summary>
        IGatewayService com;
        /// <summary>
        /// Input of the last ProgramLogin call, kept so InicializaServer can replay the same login
        /// after a reconnect.
        /// </summary>
        object g_data_in;
        object g_data_out;
        /// <summary>
        /// Error text from the replayed login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Endpoint remembered from Set_Appserver so InicializaServer can reconnect to the same
        /// host and port.
        /// </summary>
        string g_host;
        string g_port;

        public KBiRgrup()
        {
        }
        
        /// <summary>
        /// Reconnects and logs in again with the saved input. Only a login result of 1 counts as
        /// failure, and ProgramLogin returns 0 when it cannot reach the server, so a failed
        /// reconnect does not throw here; the retried call that follows raises its own error
        /// instead.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // The channel is taken from a new ServiceWrapper built for this host and port.
            com = new ServiceWrapper<IGatewayService>(host, port).Channel;
        }

        /// <summary>
        /// A faulted WCF channel throws if Close is called on it, so it is aborted instead; return
        /// skips the Close.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // The cast works because WCF channel proxies also implement IClientChannel.
                var channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                    return;
                }
                channel.Close();
            }
        }
        
        #endregion Manejo de AppServer

        #region IAppServer Members

        /// <summary>
        /// The catch order matters: FaultException derives from CommunicationException, so
        /// server-side faults must be caught first and only their message is passed on. A transport
        /// failure leads to a reconnect and one retry. An exception thrown by the retry inside the
        /// catch block is not handled by the sibling clauses and reaches the caller untranslated.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned as DBNull.Value so the COM caller receives a Null
                // variant rather than an Empty one.
                if (result == null)
                {
                    return DBNull.Value;
                }

                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var response = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (response == null)
                {
                    return DBNull.Value;
                }

                return response;
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, this one also reconnects and retries after a
        /// TimeoutException, not only after a CommunicationException.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = ""; //esto es por el parametro Command, ya que es opcional.

            // The service needs an object[]. DBNull becomes "" and is then wrapped, giving [""]; a
            // scalar such as 5 becomes [5]; an array passes through unchanged.
            if (Params is DBNull) Params = "";

            object[] tmp;
            if (Params is object[])
            {
                tmp = (object[])Params;
            }
            else
            {
                tmp = new object[1];
                tmp[0] = Params;
            }

            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tmp, ref OwnerData);

                // The array the service hands back through ref tmp is not copied into Params; the
                // caller's Params is always reset to an empty string after a successful call.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var response = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tmp, ref OwnerData);
                Params = "";
                return response;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var response = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tmp, ref OwnerData);
                Params = "";
                return response;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] tmp;
            // Any Data other than DBNull must already be an object[]. The cast runs before the
            // try, so a scalar raises InvalidCastException without being wrapped in a
            // COMException.
            if (!(Data is DBNull))
            {
                tmp = (object[])Data;
            }
            else
            {
                tmp = new object[1];
                tmp[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, tmp);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, tmp);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Same pattern as the other provider calls: pass faults through by message, reconnect and
        /// retry once on a broken channel, and label timeouts with the re-login message.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// OwnerData travels by ref both to the service and back to the COM caller, on the first
        /// attempt and on the retry.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Row and RequestType are passed to the service without any reshaping.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// This call does not reconnect; a CommunicationException is reported as a COMException
        /// carrying only its message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        #endregion

        #region IKBiRgrup Members
        /// <summary>
        /// The input is stored before the call, so InicializaServer can replay it even when this
        /// login fails.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;

                object[] tmp_out;
                // A non-array p_data_in fails this cast, and the last catch reports it as a
                // COMException with the cast error message.
                int result = com.ProgramLogin((object[])p_data_in, out tmp_out, out p_txtError);
                p_data_out = tmp_out;
                return result;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // On transport or timeout failure the method returns 0 with p_data_out set to the
                // integer 0 and the exception text as the error, instead of throwing.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Generic has no reconnect path: every failure, including a lost connection, becomes a
        /// COMException.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] tmp_in;

            // DBNull input is sent as the one-element array [""]. Any other value is cast outside
            // the try, so it must be an object[].
            if (pDataIN is DBNull)
            {
                tmp_in = new object[1];
                tmp_in[0] = "";
            }
            else
            {
                tmp_in = (object[])pDataIN;
            }

            try
            {
                object[] tmp_out;

                int result = com.Generic(tmp_in, out tmp_out);

                pDataOUT = tmp_out;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // These interface methods put two spaces between the exception type name and the
                // message text.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// pArrPrograma must be an object[]; the resulting array comes back through pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams,
                            string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] tmp_out;

                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out tmp_out);
                pDataOUT = tmp_out;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// The integer result from the service is returned unchanged; a non-array pDataIN ends in
        /// the last catch as a COMException.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// This is a one-way update with no result; failures surface only as COMException.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// This is the only IKBiRgrup method that reconnects and retries once after a
        /// CommunicationException; pStError is filled by the service on both attempts.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] tmp_out;

                int result = com.EjecutarSQL((object[])pDataIN, out tmp_out, out pStError);

                pDataOUT = tmp_out;

                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The retry runs inside the catch block, so if it fails again its exception
                // propagates without the type-name prefix the other clauses add.
                InicializaServer();
                object[] tmp_out;

                int result = com.EjecutarSQL((object[])pDataIN, out tmp_out, out pStError);

                pDataOUT = tmp_out;

                return result;
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion IKBiRgrup Members
    }
}
