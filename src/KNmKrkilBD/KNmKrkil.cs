/*
 * Exposes a COM class that forwards its calls to a session-mode WCF service channel, turning COM
 * variant arguments into the object arrays the service contract expects and reporting failures as
 * COMException. Set_Appserver must run first to build the channel. ProgramLogin records its input
 * so that InicializaServer can rebuild the channel and log in again after a
 * CommunicationException. Several methods then repeat the failed call once on the new channel,
 * while the rest only report the failure. The host, port, last login input and channel are
 * per-instance state shared by all calls, and Dispose closes or aborts the current channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmKrkilBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("7F1E8336-DCFB-403C-9152-D281C360A622")]
    [ProgId("KNmKrkilBD.KNmKrkil")]
    public class KNmKrkil : IAppServerCom, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Leaves com null, so Set_Appserver has to be called before any other member. Until then
        /// each forwarded call fails with a NullReferenceException, which the catch-all blocks
        /// rethrow as a COMException.
        /// </summary>
        public KNmKrkil()
        {

        }

        /// <summary>
        /// Text appended to the exception's full type name for timeouts, and in several methods for
        /// communication failures. The AS_ methods and Generic join the two directly, while the
        /// other methods put two spaces between them.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region Inicializar Local

        #region Inicializar servidor

        /// <summary>
        /// Current service proxy, null until Set_Appserver runs; Dispose casts it to IClientChannel
        /// to close it.
        /// </summary>
        ServiceReference.IKNmKrkilWCF com;
        /// <summary>
        /// g_data_in is the last login input, which InicializaServer replays; g_data_out only
        /// receives the output of that replayed login.
        /// </summary>
        object g_data_in, g_data_out;
        /// <summary>
        /// Error text from the replayed login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        string g_Txterror;

        /// <summary>
        /// Kept by Set_Appserver so that InicializaServer can rebuild the channel against the same
        /// endpoint.
        /// </summary>
        string g_host, g_port;
        /// <summary>
        /// Called only from catch blocks after a CommunicationException, and also after a
        /// TimeoutException in AS_GetRecords. Before any ProgramLogin has run, g_data_in is null
        /// and that null is what gets replayed.
        /// </summary>
        void InicializaServer()
        {
            // The channel is rebuilt before logging in because the contract requires sessions, and
            // a new channel starts a new session that needs its own login.
            Set_Appserver(g_host, g_port);

            // Replays the login with the input saved by the last ProgramLogin call; a result of 1
            // aborts the retry and surfaces the login's error text as a COM error.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string host, string port)
        {
            g_host = host; g_port = port;
            // Replaces the channel and aborts the previous one; every later call goes through this
            // new channel.
            ServiceReference.IKNmKrkilWCF previous = com;
            com = new ServiceWrapper<ServiceReference.IKNmKrkilWCF>(host, port).Channel;
            // The old channel is aborted only after the new one exists. Abort is used rather than
            // Close so that a channel already faulted does not throw here.
            if (previous != null) ((IClientChannel)previous).Abort();
        }
        #endregion

        #region Implementacion dBroker

        /// <summary>
        /// Retries once after a CommunicationException. The retry runs inside the catch block, so a
        /// second failure reaches the COM caller as the raw exception instead of a COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object _res = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so the COM caller gets a null variant
                // instead of an empty one; AS_GetRecords passes null through unchanged.
                if (_res == null) return DBNull.Value;
                return _res;
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException ex) { InicializaServer(); object _res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData); if (_res == null) return DBNull.Value; return _res; }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Unlike the other AS_ methods, this one reconnects and retries after a TimeoutException
        /// as well as after a CommunicationException.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            // A DBNull Params becomes an empty string, which the next step wraps, so DBNull is
            // sent as [""].
            if (Params is DBNull) Params = "";

            //Fuerza el tipo de variable 
            object[] Params_;
            // An object[] passes through unchanged, and any other value is wrapped in a
            // one-element array, e.g. 5 becomes [5] and null becomes [null].
            if (Params is object[] && (Params is System.DBNull) == false)
                Params_ = (object[])Params;
            else
            {
                Params_ = new object[1];
                Params_[0] = Params;
            }

            try
            {
                object _res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_, ref OwnerData);
                // Params goes back to the caller as an empty string; any array the service returns
                // through ref Params_ is not copied back into it.
                Params = "";
                return _res;
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException ex) { InicializaServer(); object _res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_, ref OwnerData); Params = ""; return _res; }
            catch (TimeoutException ex) { InicializaServer(); object _res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_, ref OwnerData); Params = ""; return _res; }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// FaultException carries the service's own error, so only its message is passed on; the
        /// other exception types get their type name prepended.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            //Fuerza el tipo de variable 
            object[] Data_;
            // The cast runs before the try, so a Data that is neither DBNull nor an object[]
            // throws InvalidCastException straight to the caller, unwrapped. A null Data passes
            // the check and is sent as a null array.
            if ((Data is System.DBNull) == false)
                Data_ = (object[])Data;
            else
            {
                Data_ = new object[1];
                // DBNull is sent as [""] instead of as a null array.
                Data_[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, Data_);
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException ex) { InicializaServer(); return com.AS_DataRequest(ProviderName, Data_); }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Like AS_ApplyUpdates, this reconnects and repeats the call once after a
        /// CommunicationException; a timeout is reported and not retried.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException ex) { InicializaServer(); return com.AS_GetProviderNames(); }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException ex) { InicializaServer(); return com.AS_GetParams(ProviderName, ref OwnerData); }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }


        /// <summary>
        /// OwnerData is passed by ref through to the service, so whatever value the service sends
        /// back reaches the COM caller.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException ex) { InicializaServer(); return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }
        /// <summary>
        /// The only AS_ method that does not reconnect: a CommunicationException is rethrown as a
        /// COMException carrying just the WCF message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }
        #endregion

        #region Implementación Interface
        /// <summary>
        /// Returns the server's result code, or 1 when the call fails to get through; 1 is treated
        /// as a failed login by InicializaServer.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast so that InicializaServer replays exactly what the caller
                // sent, even when this attempt fails.
                g_data_in = p_data_in;

                // A value that is not an object[] raises InvalidCastException, which the last
                // catch turns into a COMException with only its message.
                object[] p_data_in_ = (object[])p_data_in;

                object[] p_data_out_ = null;
                int _res = com.ProgramLogin(p_data_in_, out p_data_out_, out p_txtError);

                p_data_out = p_data_out_;
                return _res;
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException ex) { p_data_out = 0; p_txtError = ex.Message; return 1; }
            catch (TimeoutException ex) { p_data_out = 0; p_txtError = ex.Message; return 1; }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
        }

        /// <summary>
        /// Never reconnects: both communication failures and timeouts surface as a COMException
        /// made of the type name followed directly by Message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            //Fuerza el tipo de variable 
            object[] pDataIN_;
            // DBNull is sent as [""]. Any other non-array value fails the cast outside the try, so
            // a string input, for example, raises an unwrapped InvalidCastException.
            if (pDataIN is System.DBNull)
            {
                pDataIN_ = new object[1];
                pDataIN_[0] = "";
            }
            else
                pDataIN_ = (object[])pDataIN;

            try
            {
                object[] pDataOUT_ = null;
                int _res = com.Generic(pDataIN_, out pDataOUT_);

                pDataOUT = pDataOUT_;
                return _res;
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message); }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// This method and the four that follow share one pattern. None reconnects, and every
        /// failure other than a service fault is reported as the type name, two spaces, then either
        /// Message or the exception's own text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message); }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message); }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // pArrPrograma must be an object[]; the output array from the service is handed
                // back boxed as an object.
                object[] pArrPrograma_ = (object[])pArrPrograma;
                object[] pDataOUT_;
                com.BuscarPathProgramaArreglo(pArrPrograma_, pStParams, pStTipUsua, pStCodUsua, out pDataOUT_);
                pDataOUT = pDataOUT_;
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message); }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The cast sits inside the try, so a wrong input type comes back as a COMException
                // whose text begins with System.InvalidCastException.
                object[] pDataIN_ = (object[])pDataIN;

                return com.GenerarRMT(pDataIN_);
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message); }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// Returns nothing; success is shown only by the absence of an exception.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pDataIN_ = (object[])pDataIN;
                com.AsignaEmpresa(pDataIN_);
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message); }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// Reconnects and repeats once after a CommunicationException, taking pStError from the
        /// retried call. A timeout is reported and not retried.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            //Fuerza el tipo de variable 
            object[] pDataIN_;
            // Declared outside the try so that the retry in the CommunicationException block can
            // reuse it.
            int _res;

            // The retry casts pDataIN again because C# does not treat pDataIN_ as definitely
            // assigned inside the catch block.
            try
            {
                pDataIN_ = (object[])pDataIN;

                object[] pDataOUT_ = null;
                _res = com.EjecutarSQL(pDataIN_, out pDataOUT_, out pStError);

                pDataOUT = pDataOUT_;
                return _res;
            }
            catch (FaultException ex) { throw new System.Runtime.InteropServices.COMException(ex.Message); }
            catch (CommunicationException ex) { InicializaServer(); pDataIN_ = (object[])pDataIN; object[] pDataOUT_ = null; _res = com.EjecutarSQL(pDataIN_, out pDataOUT_, out pStError); pDataOUT = pDataOUT_; return _res; }
            catch (TimeoutException ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message); }
            catch (Exception ex) { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }
        #endregion

        #endregion


        #region IDisposable Members

        /// <summary>
        /// When com is null, no channel was ever built and there is nothing to release.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted channel would throw, so a faulted channel is aborted and any
                // other channel is closed normally.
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
