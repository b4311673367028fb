/*
 * Exposes a remote WCF service to COM clients. Each public method turns its COM variant arguments
 * into the arrays that the service contract expects. It then forwards the call through the channel
 * held in com and reports every failure as a COMException. Set_Appserver must run first to build
 * that channel. ProgramLogin stores its input so that, after a CommunicationException or
 * TimeoutException, some methods can call InicializaServer to rebuild the channel, log in again
 * and retry once. The other methods report those failures with the inactivity text in Message
 * instead of retrying.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KBiParbiBD
{
    /// <summary>
    /// COM interface for the operations that are not part of Midas.IAppServer. The fixed Guid is
    /// the interface ID that COM clients bind to, so changing it breaks clients that are already
    /// compiled.
    /// </summary>
    [Guid("58790D93-C3E9-42C9-BEEF-088DAF59BD52")]
    [ComVisible(true)]
    public interface IKBiParbi
    {
        void Set_Appserver(string valueA, string valueB);

        /// <summary>
        /// Returns the service's login result: 0 means failure, and the reason is in p_txtError.
        /// </summary>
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
    /// AutoDual makes COM generate a class interface with both dispatch and vtable access. The
    /// ProgId lets clients create the object by that name. The AS_ methods implement
    /// Midas.IAppServer, and the rest implement IKBiParbi.
    /// </summary>
    [Guid("242C43E3-A1C3-4668-9502-E89E5492CA93")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KBiParbiBD.KBiParbi")]
    public class KBiParbi : IKBiParbi, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Proxy for the remote service. It is null until Set_Appserver runs, so any call made
        /// before then hits a NullReferenceException inside its try, and the general catch reports
        /// it as a COMException.
        /// </summary>
        private ServiceReference.IKBiParbiWCF com;
        /// <summary>
        /// g_data_in keeps the last login input for InicializaServer to replay. g_data_out and
        /// g_Txterror only receive the outputs of that replay.
        /// </summary>
        private object g_data_in, g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint values from the last Set_Appserver call, reused when InicializaServer rebuilds
        /// the channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        /// <summary>
        /// Text appended to the exception type name, as in "System.TimeoutException" + Message,
        /// where a method reports a lost connection or a timeout without retrying.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Has no parameters, so COM can create the object through the ProgId; the channel is built
        /// later by Set_Appserver.
        /// </summary>
        public KBiParbi()
        {
        }


        /// <summary>
        /// Rebuilds the channel from the stored endpoint values and replays the last login. Before
        /// any ProgramLogin, g_data_in is null, so the replayed login fails and this throws with
        /// its error text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // ProgramLogin returns 0 for a failed login, also when it could not reach the server
            // (CommunicationException or TimeoutException), so that throws with its error text.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 0)
            {
                // This is thrown from inside the caller's catch block, so it reaches the COM
                // client directly and the caller makes no retry.
                throw new COMException(g_Txterror);
            }
        }

        
        #region Appserver

        /// <summary>
        /// Sends the client's delta to the named provider and returns the service's result.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {

            try
            {
                object objData = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result goes back as DBNull.Value, so the COM caller receives a null
                // variant rather than an empty one.
                return objData == null ? DBNull.Value : objData;                
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so it has to be caught
                // first. In the other order, faults raised by the server would trigger a reconnect
                // instead of being reported.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel, logs in again and retries once. If the retry fails too,
                // its exception leaves this catch block unwrapped, because the later catch clauses
                // of the same try do not cover it.
                InicializaServer();
                object objData = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return objData == null ? DBNull.Value : objData;
            }
            catch (TimeoutException)
            {
                // A timeout is handled here the same way as a lost connection: reconnect, log in
                // again and retry once.
                InicializaServer();
                object objData = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return objData == null ? DBNull.Value : objData;
            }
            catch (Exception exx)
            {
                // Any other exception is reported as its full type name followed directly by its
                // message, with no separator.
                throw new COMException(exx.GetType().FullName + exx.Message);
            }
        }

        /// <summary>
        /// The service expects Params as object[], so the COM variant is normalised first. For
        /// example, DBNull becomes "" and then {""}, the single value 5 becomes {5}, and an array
        /// passes through as it is.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText is null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";
            object[] arrParams;
            if (Params is object[] && !(Params is DBNull))
            {
                arrParams = (object[])Params;
            }
            else
            {
                arrParams = new object[1];
                arrParams[0] = Params;
            }

            try
            {
                object objData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // The caller's Params is reset to an empty string after the call, so whatever the
                // service left in arrParams is not passed back.
                Params = "";
                return objData;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object objData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return objData;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object objData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return objData;
            }
            catch (Exception exx)
            {
                throw new COMException(exx.GetType().FullName + exx.Message);
            }
        }

        /// <summary>
        /// Only DBNull is wrapped, into the one-element array {""}; any other Data is cast directly
        /// to object[].
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arrParams;
            if (!(Data is DBNull))
            {
                arrParams = (object[])Data;
            }
            else
            {
                arrParams = new object[1];
                arrParams[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, arrParams);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // A lost connection is retried once after reconnecting. A timeout, below, is not
                // retried; it is reported with the inactivity text.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrParams);
            }
            catch (TimeoutException ext)
            {
                throw new COMException(ext.GetType().FullName + Message);
            }
            catch (Exception exx)
            {
                throw new COMException(exx.GetType().FullName + exx.Message);
            }
        }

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
                // Same path as AS_DataRequest: one retry after a lost connection, and the
                // inactivity text after a timeout.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ext)
            {
                throw new COMException(ext.GetType().FullName + Message);
            }
            catch (Exception exx)
            {
                throw new COMException(exx.GetType().FullName + exx.Message);
            }
        }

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
            catch (TimeoutException ext)
            {
                throw new COMException(ext.GetType().FullName + Message);
            }
            catch (Exception exx)
            {
                throw new COMException(exx.GetType().FullName + exx.Message);
            }
        }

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
            catch (TimeoutException ext)
            {
                throw new COMException(ext.GetType().FullName + Message);
            }
            catch (Exception exx)
            {
                throw new COMException(exx.GetType().FullName + exx.Message);
            }
        }

        /// <summary>
        /// Unlike the other provider methods, this one never reconnects. A lost connection is
        /// reported with the exception's own message, and a timeout with the inactivity text.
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
            catch (CommunicationException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (TimeoutException ext)
            {
                throw new COMException(ext.GetType().FullName + Message);
            }
            catch (Exception exx)
            {
                throw new COMException(exx.GetType().FullName + exx.Message);
            }
        }


        #endregion

        #region INTERFACE
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The raw input is stored before the cast, so InicializaServer replays exactly
                // what the client sent. Input that is not an array is still stored, then fails the
                // cast and comes back as a COMException.
                g_data_in = p_data_in;
                object[] arrData_in = (object[])p_data_in;
                object[] arrData_out;
                int value = com.ProgramLogin(arrData_in, out arrData_out, out p_txtError);
                p_data_out = arrData_out;
                return value;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException exc)
            {
                // On these two failure paths p_data_out is the integer 0, not an array.
                p_data_out = 0;
                p_txtError = exc.Message;
                return 0;
            }
            catch (TimeoutException ext)
            {
                p_data_out = 0;
                p_txtError = ext.Message;
                return 0;
            }
            catch (Exception exx)
            {
                // Unlike most other methods, this message carries no exception type name.
                throw new COMException(exx.Message);
            }
        }

        /// <summary>
        /// DBNull input becomes {""}; anything else must already be an object[]. Generic never
        /// reconnects: a lost connection or a timeout is reported as the type name plus the
        /// inactivity text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arrData_in;
            if (pDataIN is DBNull)
            {
                arrData_in = new object[1];
                arrData_in[0] = "";
            }
            else
            {
                arrData_in = (object[])pDataIN;
            }
            try
            {
                object[] arrDatos;
                int value = com.Generic(arrData_in, out arrDatos);
                pDataOUT = arrDatos;
                return value;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + Message);
            }
            catch (TimeoutException ext)
            {
                throw new COMException(ext.GetType().FullName + Message);
            }
            catch (Exception exx)
            {
                throw new COMException(exx.GetType().FullName + exx.Message);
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
            catch (CommunicationException exc)
            {
                // From here on, the messages put two spaces between the type name and the text.
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ext)
            {
                throw new COMException(ext.GetType().FullName + "  " + Message);
            }
            catch (Exception exx)
            {
                throw new COMException(exx.GetType().FullName + "  " + exx.Message);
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
            catch (CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ext)
            {
                throw new COMException(ext.GetType().FullName + "  " + Message);
            }
            catch (Exception exx)
            {
                throw new COMException(exx.GetType().FullName + "  " + exx.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // Only pArrPrograma is cast; the three strings go to the service unchanged.
                object[] arrPrograma = (object[])pArrPrograma;
                object[] arrDatos;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out arrDatos);
                pDataOUT = arrDatos;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ext)
            {
                throw new COMException(ext.GetType().FullName + "  " + Message);
            }
            catch (Exception exx)
            {
                throw new COMException(exx.GetType().FullName + "  " + exx.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // A DBNull here is not converted as it is in Generic, so it fails the cast and the
                // general catch reports it.
                object[] arrData_in = (object[])pDataIN;
                return com.GenerarRMT(arrData_in);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ext)
            {
                throw new COMException(ext.GetType().FullName + "  " + Message);
            }
            catch (Exception exx)
            {
                throw new COMException(exx.GetType().FullName + "  " + exx.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] arrData_in = (object[])pDataIN;
                com.AsignaEmpresa(arrData_in);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ext)
            {
                throw new COMException(ext.GetType().FullName + "  " + Message);
            }
            catch (Exception exx)
            {
                throw new COMException(exx.GetType().FullName + "  " + exx.Message);
            }
        }

        /// <summary>
        /// The only IKBiParbi method that reconnects, logs in again and retries once, after either
        /// a lost connection or a timeout. The cast is repeated inside each catch because
        /// arrData_in only exists within the try block.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arrData_in = (object[])pDataIN;
                object[] arrDatos;
                int value = com.EjecutarSQL(arrData_in, out arrDatos, out pStError);
                pDataOUT = arrDatos;
                return value;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] arrData_in = (object[])pDataIN;
                object[] arrDatos;
                int value = com.EjecutarSQL(arrData_in, out arrDatos, out pStError);
                pDataOUT = arrDatos;
                return value;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] arrData_in = (object[])pDataIN;
                object[] arrDatos;
                int value = com.EjecutarSQL(arrData_in, out arrDatos, out pStError);
                pDataOUT = arrDatos;
                return value;
            }
            catch (Exception exx)
            {
                throw new COMException(exx.GetType().FullName + "  " + exx.Message);
            }
        }
        #endregion


        
        #region Set_AppServer y Eliminar Instancia

        /// <summary>
        /// Keeps both values so InicializaServer can rebuild the channel later. Each call closes the
        /// previous channel, as Dispose does, before it replaces com.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // Only the old channel is closed; the object itself stays usable because com is
            // replaced on the next line.
            Dispose();
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKBiParbiWCF>(valueA,valueB).Channel;
        }


        void OnChannelFaulted(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Closing a faulted WCF channel throws, so a faulted channel is aborted instead. In every
        /// other state it is closed normally.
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
