/*
 * Exposes a COM object that forwards data-provider and application calls to a WCF service channel,
 * turning COM variants into the object arrays that the service contract expects. Set_Appserver
 * must run first: it stores the host and port and builds the channel that every other method uses.
 * ProgramLogin keeps its input so that InicializaServer can rebuild the channel and log in again
 * with the same data. Most calls turn service faults and other errors into COMException. Some
 * calls reconnect and retry once after a CommunicationException, while others only report it.
 */
using System;

using System.ServiceModel;
using System.Runtime.InteropServices;

using KactusDiscovery;

namespace KNmIcbdiBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("04B7928B-1F91-4CF8-83FA-1C5DDA645ED7")]
    [ProgId("KNmIcbdiBD.KNmIcbdi")]

    
    public class KNmIcbdi : IAppServerBridge, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Appended to the exception type name in the COMException text for timeouts and, in
        /// several methods, for communication errors.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Stays null until Set_Appserver runs. An operation called before that fails on the null
        /// channel and reaches the caller as a COMException.
        /// </summary>
        private ServiceReference.IKNmIcbdiWCF com;
        /// <summary>
        /// Holds the last login input given to ProgramLogin, so that InicializaServer can repeat
        /// the login with the same data after reconnecting.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        /// <summary>
        /// Receives the server's error text from the repeated login. It becomes the COMException
        /// message when that login returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// The host and port are kept so that InicializaServer can rebuild the channel to the same
        /// endpoint.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// The constructor does nothing, so COM can create the object before any endpoint is known.
        /// No channel exists until Set_Appserver is called.
        /// </summary>
        public KNmIcbdi() { }

        /// <summary>
        /// Rebuilds the channel from the stored endpoint and repeats the login with the stored
        /// input. Only a result of 1 counts as failure. If the repeated login hits a communication
        /// error or timeout, ProgramLogin returns 0, so nothing is thrown here and the caller's
        /// retry goes ahead on the new channel.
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
            // The old channel is aborted before a new one replaces it.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // Every operation in this class reaches the server only through this channel, so
            // replacing it here switches all later calls to the new endpoint.
            com = new ServiceWrapper<ServiceReference.IKNmIcbdiWCF>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }


        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel is aborted rather than closed, because Close on a faulted WCF
                // channel throws instead of shutting down quietly.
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

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object rvar;
            try
            {
                rvar = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is handed to COM as DBNull.Value, so the caller gets a
                // database-null variant instead of an empty reference.
                if (rvar == null)
                {
                    return DBNull.Value;
                }
                return rvar;
            }
            catch (FaultException fex)
            {
                // FaultException derives from CommunicationException, so it must be caught first.
                // Otherwise a server-side fault would trigger the reconnect-and-retry path. The
                // fault's own message is passed on unchanged.
                throw new COMException(fex.Message);

            }
            catch (CommunicationException cex)
            {
                // Reconnects and retries exactly once.
                InicializaServer();
                // The retry runs outside any handler. If it fails again, its exception leaves this
                // method without being turned into a COMException.
                rvar = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (rvar == null)
                {
                    return DBNull.Value;
                }
                return rvar;

            }
            catch (TimeoutException tex)
            {
                // The server may have applied the update already, so it is not sent again.
                InicializaServer();
                throw new COMException(tex.GetType().FullName + MensajeInactividad);

            }
            catch (Exception ex)
            {
                // The type name is joined to the message with no separator, for example
                // "System.InvalidCastException" directly followed by the exception's text.
                throw new COMException(ex.GetType().FullName + ex.Message);

            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The service receives an empty string rather than null for a missing command text.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // A database-null Params becomes an empty string, which the next step wraps as the
            // one-element array {""}.
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] p;
            // An existing array is passed through as it is, and any other value is wrapped. For
            // example, Params = 7 is sent as {7}.
            if (Params is object[] && !(Params is DBNull))
            {
                p = (object[])Params;
            }
            else
            {
                p = new Object[1];
                p[0] = Params;
            }

            object rvar;
            try
            {
                rvar = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                // The caller always gets an empty string back in Params. Whatever the service
                // writes into p is not copied back.
                Params = "";
                return rvar;

            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);

            }
            catch (CommunicationException cex)
            {
                InicializaServer();
                rvar = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return rvar;

            }
            catch (TimeoutException tex)
            {
                // Unlike the other operations, a timeout here also reconnects and repeats the read
                // once.
                InicializaServer();
                rvar = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return rvar;

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);

            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] p;
            // Any Data that is not DBNull must already be an object array. This cast sits outside
            // the try, so a wrong type reaches the COM caller as an unwrapped
            // InvalidCastException.
            if (!(Data is DBNull))
            {
                p = (object[])Data;
            }
            else
            {
                // A database-null Data is sent as the one-element array {""}.
                p = new Object[1];
                p[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, p);

            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);

            }
            catch (CommunicationException cex)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, p);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + MensajeInactividad);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);

            }
        }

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
            catch (CommunicationException cex)
            {
                // The lookup is repeated once on the rebuilt channel. A timeout, however, is only
                // reported.
                InicializaServer();
                return com.AS_GetProviderNames();

            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + MensajeInactividad);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);

            }
        }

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
            catch (CommunicationException cex)
            {
                // This follows the same single reconnect-and-retry rule as AS_GetProviderNames.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + MensajeInactividad);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);

            }
        }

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
            catch (CommunicationException cex)
            {
                // Row and RequestType are sent again unchanged on the new channel.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + MensajeInactividad);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);

            }
        }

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
            catch (CommunicationException cex)
            {
                // A communication error is not retried here. It is reported with the exception's
                // own message.
                throw new COMException(cex.Message);

            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + MensajeInactividad);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);

            }
        }



     
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the call, so later reconnects reuse it even when this
                // login fails.
                g_data_in = p_data_in;
                // A non-array input makes this cast throw InvalidCastException. The final handler
                // then reports it as a COMException carrying only the message text.
                object[] pCOMIN = (object[])p_data_in;
                object[] pCOMOUT;
                int rvar = com.ProgramLogin(pCOMIN, out pCOMOUT, out p_txtError);
                p_data_out = pCOMOUT;

                return rvar;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);

            }
            catch (CommunicationException cex)
            {
                // Communication errors and timeouts are returned, not thrown: the result is 0, the
                // output is the integer 0 and the error text holds the exception message.
                p_data_out = 0;
                p_txtError = cex.Message;
                return 0;

            }
            catch (TimeoutException tex)
            {
                p_data_out = 0;
                p_txtError = tex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);

            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pCOMIN;
            if (pDataIN is DBNull)
            {
                // A database-null input is sent as {""}. Any other value must be an object array,
                // because this cast runs before the try.
                pCOMIN = new Object[1];
                pCOMIN[0] = "";
            }
            else
            {
                pCOMIN = (object[])pDataIN;
            }

            try
            {
                object[] pCOMOUT;
                int result = com.Generic(pCOMIN, out pCOMOUT);
                pDataOUT = pCOMOUT;
                return result;

            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);

            }
            catch (CommunicationException cex)
            {
                // A communication error is reported with the inactivity message and is not
                // retried.
                throw new COMException(cex.GetType().FullName + MensajeInactividad);

            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + MensajeInactividad);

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
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);

            }
            catch (CommunicationException cex)
            {
                // From here on, messages put two spaces between the type name and the text, for
                // example the type name, then "  ", then MensajeInactividad.
                throw new COMException(cex.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + MensajeInactividad);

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
                // This has no return value and no retry, so any failure reaches the caller only as
                // a COMException.
                com.ActualizarSalidas(pStCodProg);

            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);

            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + MensajeInactividad);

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
                // The cast is inside the try, so a non-array argument is reported as a
                // COMException that begins with System.InvalidCastException.
                object[] pCOMIN = (object[])pArrPrograma;
                object[] pCOMOUT;
                com.BuscarPathProgramaArreglo(pCOMIN, pStParams, pStTipUsua, pStCodUsua, out pCOMOUT);
                pDataOUT = pCOMOUT;

            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);

            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + MensajeInactividad);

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
                // A non-array input is reported the same way as in BuscarPathProgramaArreglo,
                // through the general handler.
                object[] pCOMIN = (object[])pDataIN;
                return com.GenerarRMT(pCOMIN);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + MensajeInactividad);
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
                object[] pCOMIN = (object[])pDataIN;
                // No result comes back, so a missing exception is the only sign of success.
                com.AsignaEmpresa(pCOMIN);

            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);

            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }
        }

        /// <summary>
        /// This is the only call with output parameters that is retried. The input is cast again in
        /// the retry because variables declared in try are out of scope in catch.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pCOMIN = (object[])pDataIN;
                object[] pCOMOUT;
                int rvar = com.EjecutarSQL(pCOMIN, out pCOMOUT, out pStError);
                pDataOUT = pCOMOUT;
                return rvar;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);

            }
            catch (CommunicationException cex)
            {
                // The out parameters must be set on every returning path, so the retry assigns
                // pDataOUT and pStError again from the second call.
                InicializaServer();
                object[] pCOMIN = (object[])pDataIN;
                object[] pCOMOUT;
                int rvar = com.EjecutarSQL(pCOMIN, out pCOMOUT, out pStError);
                pDataOUT = pCOMOUT;
                return rvar;

            }
            catch (TimeoutException tex)
            {
                // The server may have run the statement already, so it is not sent again.
                InicializaServer();
                throw new COMException(tex.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }
        }

    }
}
