/*
 * Exposes a WCF session service to COM clients. Each method of KSoSeyde forwards its call to the
 * channel stored by Set_Appserver, casts COM variant arguments to the object arrays the contract
 * expects, and turns failures into COMException. Set_Appserver must run first and ProgramLogin
 * next, because its input is kept for replay. On a lost connection or a timeout, several methods
 * call InicializaServer, which rebuilds the channel from the stored host and port, repeats the
 * login, and then repeats the original call once. Methods differ in which failures get that single
 * retry and which are raised at once.
 */
namespace KSoSeydeBD
{
    using System;
    using System.Runtime.InteropServices;
    using KactusDiscovery;
    using System.ServiceModel;

    /// <summary>
    /// AutoDual publishes a class interface that supports both dispatch and vtable binding, so COM
    /// callers can bind to these members early or late. The fixed Guid and ProgId identify the
    /// class in the registry.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("2C88992A-1E66-4715-AB8E-ED10375AEE7A"), ProgId("KSoSeydeBD.KSoSeyde")]
    public class KSoSeyde : IKSoSeyde, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Replaced on every Set_Appserver call, including the reconnects done by InicializaServer.
        /// The old channel is aborted there.
        /// </summary>
        private ServiceReference.IKSoSeydeWCF com;
        /// <summary>
        /// Text added after the exception type name when a timeout or lost connection is raised
        /// instead of retried; it replaces the exception's own message in those cases.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Login input from the latest ProgramLogin call, kept uncast so InicializaServer can send
        /// it again on a new channel; it is null until ProgramLogin runs.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Output of the replayed login; InicializaServer reads it only to see whether ProgramLogin
        /// stored the boxed 0 of a connection failure here.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text of the replayed login, used as the message of the COMException that
        /// InicializaServer raises.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, read back by InicializaServer to rebuild
        /// the channel.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Retries once after a lost connection and after a timeout. FaultException derives from
        /// CommunicationException, so its clause has to come first; the compiler rejects the other
        /// order.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is replaced with DBNull.Value, which COM interop passes as a null
                // variant instead of an empty one.
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (FaultException e)
            {
                // A fault returned by the server is raised with the server's message only, without
                // the type name the other clauses add.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and logs in again, then repeats the call once. Anything thrown by
                // InicializaServer or by the repeated call leaves the method unchanged, since the
                // later catch clauses of this try do not cover code inside a catch block.
                InicializaServer();
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (Exception e)
            {
                // Any other exception is raised with its type name directly followed by its
                // message, with no space between. This includes the NullReferenceException thrown
                // when Set_Appserver has not run, which gives "System.NullReferenceException"
                // followed by its text.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments before the call: a null CommandText becomes an empty
        /// string, and Params becomes the object array the contract needs. Retries once on a lost
        /// connection or a timeout.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            // DBNull becomes an empty string, which the next step wraps, so the server receives
            // {""} rather than a DBNull element.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] o;
            // An array is passed as it is. Any single value, null included, is wrapped in a
            // one-element array, so Params = 5 gives {5}.
            if ((Params is object[]))
            {
                o = ((object[])Params);
            }
            else
            {
                o = new object[] { Params };
            }
            try
            {
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref o, ref OwnerData);
                // Params is reset to an empty string after the call; the array the server returns
                // through o is not copied back to the caller.
                Params = "";
                return result;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref o, ref OwnerData);
                Params = "";
                return result;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref o, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object array. DBNull becomes {""}. A value of another type
        /// fails the cast before the try block, so its InvalidCastException reaches the caller
        /// without becoming a COMException. Only a lost connection is retried; a timeout is raised
        /// with the type name followed by Message.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] o;
            if (!(Data is DBNull))
            {
                o = ((object[])Data);
            }
            else
            {
                o = new object[] { "" };
            }
            try
            {
                return this.com.AS_DataRequest(ProviderName, o);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return this.com.AS_DataRequest(ProviderName, o);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Handles failures the same way as AS_DataRequest: one retry after a lost connection, and
        /// no retry after a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Handles failures the same way as AS_DataRequest. OwnerData is passed through by
        /// reference to the server call.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row is forwarded without conversion; failures are handled as in AS_DataRequest, with one
        /// retry after a lost connection only.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Never retried. A lost connection is raised with its own message, and a timeout with the
        /// type name followed by Message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Unlike the other methods, it reports a lost connection or timeout through its return
        /// value instead of raising: it returns 0, with the boxed int 0 in p_data_out and the
        /// exception message in p_txtError. InicializaServer relies on that int to tell a failed
        /// reconnect from a real reply, whose output is an array.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {

                // Stored before the cast, so a later reconnect replays this input even if the cast
                // or the call below fails.
                this.g_data_in = p_data_in;
                // A value that is not an object array fails here and is raised by the last clause
                // as a COMException carrying only the message.
                object[] o = ((object[])p_data_in);
                object[] oOut;

                int num = this.com.ProgramLogin(o, out oOut, out p_txtError);
                p_data_out = oOut;
                return num;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (System.TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        /// <summary>
        /// DBNull input becomes {""}; any other value must be an object array, because the cast
        /// runs before the try block. Nothing is retried: a lost connection or timeout is raised
        /// with the type name followed by Message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] o;
            if (pDataIN is DBNull)
            {
                o = new object[] { "" };
            }
            else
            {
                o = ((object[])pDataIN);
            }
            try
            {
                object[] oOut;

                int num = this.com.Generic(o, out oOut);
                pDataOUT = oOut;
                return num;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's date value without any retry. Error texts join the type name and
        /// the message with two spaces, for example "System.TimeoutException  " followed by
        /// Message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return this.com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// No retry; the error texts are built as in BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object array; a wrong type is caught by the last clause. The
        /// array the server returns is handed back through pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] o = ((object[])pArrPrograma);
                object[] oOut;

                this.com.BuscarPathProgramaArreglo(o, pStParams, pStTipUsua, pStCodUsua, out oOut);
                pDataOUT = oOut;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the server's int result; the input must be an object array, and nothing is
        /// retried.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            { 
                object[] o = ((object[])pDataIN);
                return this.com.GenerarRMT(o);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The input must be an object array; there is no result and no retry, and error texts are
        /// built as in BuscarFechaServidor.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] o = ((object[])pDataIN);
                this.com.AsignaEmpresa(o);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The result 1 from the repeated login is raised with the server's text. ProgramLogin
        /// returns 0 on its own connection failures, with 0 in place of the data, so a reconnect
        /// that cannot reach the server is raised with that failure's message.
        /// </summary>
        private void InicializaServer()
        {
            // Set_Appserver aborts the old channel and opens a new one. The contract requires
            // sessions, so the new channel starts a fresh session, and the login has to be
            // replayed before any retried call.
            this.Set_Appserver(this.g_host, this.g_port);
            // If ProgramLogin raises, as it does for a server fault, that exception leaves here
            // unchanged and the original call is not repeated.
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1 || this.g_data_out is int)
            {
                throw new System.Runtime.InteropServices.COMException(this.g_Txterror);
            }
        }

        /// <summary>
        /// Retries once after a lost connection or a timeout, as AS_ApplyUpdates does; the server's
        /// error text comes back through pStError, not as an exception.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] o = ((object[])pDataIN);
                object[] oOut;

                int num = this.com.EjecutarSQL(o, out oOut, out pStError);
                pDataOUT = oOut;
                return num;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                // pDataIN is cast again because o belongs to the try block; an input that failed
                // the first cast went to the last clause and never reaches this one.
                object[] o2 = ((object[])pDataIN);
                object[] oOut;

                int num = this.com.EjecutarSQL(o2, out oOut, out pStError);
                pDataOUT = oOut;
                return num;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();

                object[] o2 = ((object[])pDataIN);
                object[] oOut;

                int num = this.com.EjecutarSQL(o2, out oOut, out pStError);
                pDataOUT = oOut;
                return num;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Stores the values first so a later reconnect can rebuild the same channel. The channel
        /// comes from ServiceWrapper.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            // Abort is used instead of Close because it does not wait on the server and also works
            // on a faulted channel.
            if (this.com != null)
            {
                ((ICommunicationObject)this.com).Abort();
            }
            // The channel is later cast to ICommunicationObject and IClientChannel, so the type
            // ServiceWrapper returns must implement both.
            com = new ServiceWrapper<ServiceReference.IKSoSeydeWCF>(host, port).Channel;
        }

        /// <summary>
        /// Close throws on a faulted channel, so a faulted channel is aborted instead. When
        /// Set_Appserver never ran, com is null and there is nothing to release.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted) {
                    ((IClientChannel)com).Abort();
                }
                else {
                    ((ICommunicationObject)com).Close();
                }
            }
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
    }
}
