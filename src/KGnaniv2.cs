/*
 * Exposes a server-side program service to COM clients by forwarding each call over a WCF client
 * channel held in one field. Values that arrive from COM as loosely typed objects or DBNull are
 * reshaped into the object arrays the service contract expects. Service failures are rethrown as
 * COMException. Set_Appserver must run before any other call, because it creates the channel.
 * ProgramLogin records the login input so that the private reconnect routine can rebuild the
 * channel and log in again; some methods then retry their call once after a lost connection or a
 * timeout.
 */
using System;
using System.ServiceModel;
using KactusDiscovery;



namespace KGnaniv2BD
{
    /// <summary>
    /// COM-facing contract for the non-Midas operations. Its signatures use plain object and out
    /// parameters so that COM variants and arrays can pass through without typed marshalling.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("5F615564-4E64-488B-BC5C-D0C36D9CE518")]
    public interface IKGnaniv2
    {
        void Set_Appserver(string pStServidor, string pStPuerto);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        System.DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual exposes both this class's own members and the Midas.IAppServer members to late- and
    /// early-bound COM callers. The service channel and the last connection and login data are kept
    /// per instance.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.Guid("C34C91E8-4D08-4C71-9DD8-4A5B6419C6EE")]
    [System.Runtime.InteropServices.ProgId("KGnaniv2BD.KGnaniv2")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class KGnaniv2 : IKGnaniv2, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Fixed message text that replaces the exception text when a call fails because the
        /// connection was lost or timed out, prefixed by the exception type name.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Channel proxy to the service, replaced by each Set_Appserver call. It is also cast to
        /// IClientChannel to abort or close the underlying connection.
        /// </summary>
        private ServiceReference.IKGnaniv2WCF com;

        /// <summary>
        /// Sends a batch of updates and returns the service result. If the connection is lost or
        /// the call times out, it reconnects and sends the same arguments once more.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object rta = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is mapped to DBNull.Value, so the COM caller receives a Null
                // variant instead of a missing object.
                if (rta == null)
                {
                    return DBNull.Value;
                }
                return rta;
            }
            catch (FaultException exc)
            {
                // Faults raised by the service pass their message through unchanged, with no type
                // name added.
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                // FaultException derives from CommunicationException, so the fault catch has to
                // come first; otherwise service faults would trigger a reconnect. InicializaServer
                // replaces the channel and logs in again with the stored login input.
                InicializaServer();
                // The retry sits outside any try. If it fails, the exception reaches the caller as
                // it is and is not wrapped in a COMException.
                object rta = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (rta == null)
                {
                    return DBNull.Value;
                }
                return rta;
            }
            catch (TimeoutException exc)
            {
                InicializaServer();
                object rta = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (rta == null)
                {
                    return DBNull.Value;
                }
                return rta;
            }
            catch (Exception exc)
            {
                // The type name and message are joined with no separator. For example, a
                // NullReferenceException thrown because Set_Appserver was never called surfaces as
                // "System.NullReferenceException" followed directly by its message.
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Snapshot of the last login and server settings. ProgramLogin and Set_Appserver write
        /// these, and InicializaServer replays them to restore a session.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        private string g_servidor;
        private string g_puerto;

        /// <summary>
        /// Rebuilds the channel with the last server and port, then repeats ProgramLogin with the
        /// last login input. Its callers retry their own request only after this returns.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            // Only a login result of 1 counts as failure here. A lost connection during this login
            // makes ProgramLogin return 0, so no exception is thrown at this point, and the
            // caller's retry runs on the new channel.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Fetches records through the service. CommandText and Params are normalised first,
        /// because the contract requires a string and an object array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The service receives "" in place of a null command text.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // A DBNull from the COM side becomes "", which is then wrapped below as a one-element
            // array. Example: Params = DBNull gives parametros = { "" }.
            if (Params is System.DBNull)
            {
                Params = "";
            }
            object[] parametros;
            // An array from COM is sent as it is. Any single value, including the "" set above, is
            // wrapped as the only element.
            if (Params is object[] && !(Params is DBNull))
            {
                parametros = (object[])Params;
            }
            else
            {
                parametros = new object[1];
                parametros[0] = Params;
            }
            try
            {
                // parametros is passed by ref, so the retry calls below reuse whatever the service
                // left in it after the failed attempt.
                object rta = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // After the call, Params handed back to the caller is always "". Any values the
                // server returned in parametros are not passed back.
                Params = "";
                return rta;
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                InicializaServer();
                object rta = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return rta;
            }
            catch (TimeoutException exc)
            {
                InicializaServer();
                object rta = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return rta;
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Sends a custom data request. Data must be either DBNull, which is sent as { "" }, or an
        /// object array, because the cast below runs before the try.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] parametros;
            if (!(Data is DBNull))
            {
                parametros = (object[])Data;
            }
            else
            {
                parametros = new object[1];
                parametros[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (TimeoutException exc)
            {
                // Unlike AS_ApplyUpdates and AS_GetRecords, a timeout here is not retried and
                // surfaces as the inactivity message.
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                // A lost connection leads to one reconnect and one uncaught retry. Timeouts are
                // reported without a retry.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {

                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Row and OwnerData are forwarded unchanged. The contract declares object[] as a known
        /// type, so an array Row is serialised as such.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {

                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Runs a provider command. Changes the service makes to Params and OwnerData flow back
        /// through the ref parameters. This call is never retried.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
                return;
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                // A lost connection is reported with the original exception message, not the
                // inactivity message.
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Must be called before any forwarding method. Until then com is null, and every call
        /// fails inside its try with a NullReferenceException that is wrapped as a COMException.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            // Stored so that InicializaServer can reconnect to the same server and port later.
            g_servidor = pStServidor;
            g_puerto = pStPuerto;
            // The previous channel, broken or not, is released before it is replaced.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            //Getting Channel
            com = new ServiceWrapper<ServiceReference.IKGnaniv2WCF>(pStServidor, pStPuerto).Channel;
        }

        /// <summary>
        /// Logs in with an object array from COM and returns the service's result code together
        /// with its output array and error text.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the call so that a later reconnect can repeat this same login.
                g_data_in = p_data_in;
                object[] parametros = (object[])p_data_in;
                object[] w_data_out;
                int rta = com.ProgramLogin(parametros, out w_data_out, out p_txtError);
                p_data_out = w_data_out;
                return rta;

            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                // On a lost connection or timeout, the method reports through its out values
                // instead of throwing: result 0, the boxed integer 0 as output and the exception
                // message as error text.
                p_data_out = 0;
                p_txtError = exc.Message;
                return 0;
            }
            catch (TimeoutException exc)
            {
                p_data_out = 0;
                p_txtError = exc.Message;
                return 0;
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
        }

        /// <summary>
        /// Runs a general-purpose service operation. A DBNull input is sent as { "" }, and any
        /// other input must be an object array. Connection errors are never retried.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] parametros;
            if (pDataIN is DBNull)
            {
                parametros = new object[1];
                parametros[0] = "";
            }
            else
            {
                parametros = (object[])pDataIN;
            }

            try
            {
                object[] w_data_out;
                int rta = com.Generic(parametros, out w_data_out);
                pDataOUT = w_data_out;
                return rta;
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                // Both lost connections and timeouts are reported with the inactivity message
                // prefixed by the exception type name.
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Returns the date and time as reported by the service.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                // From this method on, the type name and the message are separated by two spaces,
                // for example "System.TimeoutException  " followed by the inactivity message.
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }

        }

        /// <summary>
        /// Forwards the program code string unchanged. The service call returns nothing.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object array. The output array from the service is returned
        /// through pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {

                object[] parametros = (object[])pArrPrograma;
                object[] data_out;
                com.BuscarPathProgramaArreglo(parametros, pStParams, pStTipUsua, pStCodUsua, out data_out);
                pDataOUT = data_out;
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Forwards the input array and returns the service's integer result as it is.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] parametros = (object[])pDataIN;
                int rta = com.GenerarRMT(parametros);
                return rta;
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// pDataIN must be an object array. An invalid cast is caught by the final catch and
        /// reported with its type name.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] parametros = (object[])pDataIN;
                com.AsignaEmpresa(parametros);
            }
            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Runs a SQL request on the service and returns its result code, output array and error
        /// text. On a lost connection or a timeout it reconnects and runs the same request once
        /// more.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] parametros = (object[])pDataIN;
                object[] data_out;
                int rta = com.EjecutarSQL(parametros, out data_out, out pStError);
                pDataOUT = data_out;
                return rta;
            }

            catch (FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                InicializaServer();
                // Locals declared inside the try are out of scope in the catch, so the input is
                // cast again for the retry.
                object[] parametros = (object[])pDataIN;
                object[] data_out;
                int rta = com.EjecutarSQL(parametros, out data_out, out pStError);
                pDataOUT = data_out;
                return rta;
            }
            catch (TimeoutException exc)
            {
                InicializaServer();
                object[] parametros = (object[])pDataIN;
                object[] data_out;
                int rta = com.EjecutarSQL(parametros, out data_out, out pStError);
                pDataOUT = data_out;
                return rta;
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Releases the channel if one was created.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                // WCF Close on a faulted channel throws, so a faulted channel is aborted instead.
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }
    }
}
