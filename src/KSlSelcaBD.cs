/*
 * Exposes a server's operations to COM clients by forwarding each call to a WCF channel held in
 * one field, and turns WCF errors into COMException. Set_Appserver must run first: it keeps its
 * two arguments and builds the channel. ProgramLogin keeps its input, so InicializaServer can
 * later rebuild the channel from those arguments and log in again with the same data. Some methods
 * use that path on a CommunicationException, or on a timeout, and repeat the call once. The other
 * methods raise the error as a COMException.
 */
using System;
using System.Linq.Expressions;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.ServiceModel.Description;
using Midas;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KSlSelcaBD
{
    /// <summary>
    /// COM interface with the calls that are not part of Midas.IAppServer. The fixed Guid gives COM
    /// clients a stable interface identity, so its signatures and their order are part of that
    /// contract.
    /// </summary>
    [Guid("BF1B8118-7294-4929-B91A-83C9F3F75796")]
    [ComVisible(true)]
    public interface IKSlSelca
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int EnviarCorreo(object pDataIn, out object pDataOut, out string pStError);
    }

    /// <summary>
    /// Registered under the ProgId shown. AutoDual exposes the class's public members to both
    /// early-bound and late-bound COM callers.
    /// </summary>
    [Guid("3A4F9416-B1F3-4183-9D62-8332FCF16B97")]
    [ComVisible(true)]
    [ProgId("KSlSelcaBD.KSlSelca")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KSlSelca : IKSlSelca, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Typed channel to the WCF service. It is null until Set_Appserver runs, replaced by each
        /// InicializaServer, and closed or aborted in Dispose.
        /// </summary>
        ServiceReference.IKSlSelcaWCF com;

        #region "Variables APPSERVER"
        /// <summary>
        /// The last input passed to ProgramLogin, replayed by InicializaServer when it logs in
        /// again.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Output and error text from the re-login done by InicializaServer. Only the error text is
        /// read, and only when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Arguments of the last Set_Appserver call, reused to rebuild the channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        #endregion

        /// <summary>
        /// Text appended to communication and timeout errors whose call is not sent again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        #region "Funciones para el Appserver"
        #region "Funciones declaradas en el cliente"
        #region "IAppServer Members"
        /// <summary>
        /// Forwards the update to the service. A null result is returned as DBNull.Value, so the
        /// COM caller receives a variant null.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object rta;
            try
            {                
                rta = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (rta == null)
                {
                    return DBNull.Value;
                }
                return rta;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // A FaultException carries an error reported by the service, and only its message
                // is passed on.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Rebuilds the channel, logs in again, and repeats the call once. An exception
                // raised inside this catch is not caught by the clauses below. It leaves the
                // method as it is, without being wrapped in a COMException.
                InicializaServer();
                rta = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (rta == null)
                {
                    return DBNull.Value;
                }
                return rta;
            }
            catch (System.TimeoutException ex)
            {
                // The server may already have applied the delta, so it is not sent again.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception generalEx)
            {

                // The type name and the message are joined with no separator.
                throw new COMException(generalEx.GetType().FullName + generalEx.Message);
            }
        }

        /// <summary>
        /// The contract needs a non-null command text and an object[] of parameters. Example:
        /// Params = DBNull becomes "", which is then wrapped as [""]. Params = 5 becomes [5]. An
        /// object[] {a, b} is passed through as that same array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }

            if (Params is DBNull)
            {
                Params = "";
            }

            object[] parameters;
            if (Params is object[] && !(Params is DBNull))
            {
                parameters = (object[])Params;
            }
            else
            {
                parameters = new object[1];
                parameters[0] = Params;
            }
       
            object rta;
            try
            {
                // Params is handed back to the caller as an empty string, whatever the service
                // wrote into parameters.
                rta = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                Params = "";
                return rta;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                rta = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                Params = "";
                return rta;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                rta = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                Params = "";               
                return rta;
           }
            catch (Exception generalEx)
            {
                throw new COMException(generalEx.GetType().FullName + generalEx.Message);
            }
        }

        /// <summary>
        /// Data must be an object[] or DBNull. DBNull becomes [""]. The cast runs before the try,
        /// so another type raises InvalidCastException without a COMException wrapper.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] parameters;
            if (!(Data is DBNull))
            {
                parameters = (object[])Data;
            }
            else
            {
                parameters = new object[1];
                parameters[0] = "";
            }


            try
            {
                return com.AS_DataRequest(ProviderName, parameters);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parameters);
            }
            catch (System.TimeoutException ex)
            {
                // A timeout gets no reconnect and no retry here. The caller gets the exception
                // type followed by the fixed message.
                throw new COMException(ex.GetType().FullName + this.Message);
            }

            catch (Exception generalEx)
            {
                throw new COMException(generalEx.GetType().FullName + generalEx.Message);
            }
        }

        /// <summary>
        /// Same pattern: a communication error causes one reconnect and retry, and a timeout
        /// becomes a COMException.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {

                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception generalEx)
            {
                throw new COMException(generalEx.GetType().FullName + generalEx.Message);
            }
        }

        /// <summary>
        /// OwnerData passes by reference through to the service, on the first call and on the retry
        /// alike.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {

                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception generalEx)
            {
                throw new COMException(generalEx.GetType().FullName + generalEx.Message);
            }
        }

        /// <summary>
        /// Row is forwarded as is. Only communication errors are retried, after a reconnect.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {

                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception generalEx)
            {
                throw new COMException(generalEx.GetType().FullName + generalEx.Message);
            }
        }

        /// <summary>
        /// Has no reconnect path. A communication error is raised as a COMException with its own
        /// message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex) // error de comunicacion
            {
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {

                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception generalEx)
            {
                throw new COMException(generalEx.GetType().FullName + generalEx.Message);
            }
        }
        #endregion

        #region "ProgramLogin"
        /// <summary>
        /// Calls the service's login and returns its code. A communication error or a timeout does
        /// not throw. It returns 0, sets p_data_out to a boxed 0 rather than an array, and puts the
        /// exception message in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so InicializaServer replays this input even
                // if this login fails.
                g_data_in = p_data_in;
                // A non-array input raises InvalidCastException here. The general catch raises it
                // as a COMException with its message only.
                object[] parameters = (object[])p_data_in;
                object[] rtaWCF;
                int rta = com.ProgramLogin(parameters, out rtaWCF, out p_txtError);
                p_data_out = rtaWCF;
                return rta;                
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception generalEx)
            {
                throw new COMException(generalEx.Message);
            }
        }
        #endregion

        #region "Genéricos"
        /// <summary>
        /// DBNull becomes [""]. The cast runs before the try, so a non-array value other than
        /// DBNull raises InvalidCastException without a COMException wrapper.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] parameters;
            if (pDataIN is DBNull)
            {
                parameters = new object[1];
                parameters[0] = "";
            }
            else
            {
                parameters = (object[])pDataIN;
            }
            try
            {
                object[] rtaWCF;
                int rta = com.Generic(parameters, out rtaWCF);
                pDataOUT = rtaWCF;
                return rta;
 

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // A communication error is not retried. It gives the exception type plus the fixed
                // message.
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (System.TimeoutException ex)
            {

                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception generalEx)
            {
                throw new COMException(generalEx.GetType().FullName + generalEx.Message);
            }
        }
        #endregion

        #region "APPSERVERS KSlSeltrans"
        #region "BuscarFechaServidor(1000)"
        /// <summary>
        /// Returns the service's date and time. For these methods, the error texts join the type
        /// name and the message with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
   
            }

            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + this.Message);
               
            }
            catch (System.TimeoutException ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + this.Message);
                
            }
            catch (Exception generalEx)
            {
                throw new COMException(generalEx.GetType().FullName + "  " + generalEx.Message);
            }
        }
        #endregion

        #region "ActualizarSalidas(1239)"
        /// <summary>
        /// Forwards the code unchanged. Every failure becomes a COMException, with no reconnect.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + this.Message);

            }
            catch (System.TimeoutException ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + this.Message);

            }
            catch (Exception generalEx)
            {
                throw new COMException(generalEx.GetType().FullName + "  " + generalEx.Message);
            }
        }
        #endregion

        #region "BuscarPathProgramaArreglo(1241)"
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument becomes a COMException
                // through the general catch.
                object[] parameters = (object[])pArrPrograma;                
                object[] rta;
                // The service fills rta, which is returned to the COM caller through pDataOUT.
                com.BuscarPathProgramaArreglo(parameters, pStParams, pStTipUsua, pStCodUsua, out rta);
                pDataOUT = rta;
            }

            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + this.Message);

            }
            catch (System.TimeoutException ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + this.Message);

            }
            catch (Exception generalEx)
            {
                throw new COMException(generalEx.GetType().FullName + "  " + generalEx.Message);
            }
        }
        #endregion
        #region "GenerarRMT"
        /// <summary>
        /// Returns the service's integer result. The input must be an object[].
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] parameters = (object[])pDataIN;                
                return com.GenerarRMT(parameters);
            }

            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + this.Message);

            }
            catch (System.TimeoutException ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + this.Message);

            }
            catch (Exception generalEx)
            {
                throw new COMException(generalEx.GetType().FullName + "  " + generalEx.Message);
            }
        }
        #endregion
        #region "AsignaEmpresa(1239)"
        /// <summary>
        /// Forwards the array. Nothing is returned, and no failure is retried.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] parameters = (object[])pDataIN;
                
                com.AsignaEmpresa(parameters);

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + this.Message);

            }
            catch (System.TimeoutException ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + this.Message);

            }
            catch (Exception generalEx)
            {
                throw new COMException(generalEx.GetType().FullName + "  " + generalEx.Message);
            }
        }




        #region "EjecutarSQL(1239)"
        /// <summary>
        /// Runs the request on the service and returns its code, its output array and its error
        /// text.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] parameters = (object[])pDataIN;
                object[] rta;
                int result = com.EjecutarSQL(parameters, out rta, out pStError);
                pDataOUT = rta;
                return result;
            }

            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The array is cast again because the one from the try block is not in scope in
                // this catch.
                object[] parameters = (object[])pDataIN;
                object[] rta;
                int result = com.EjecutarSQL(parameters, out rta, out pStError);
                pDataOUT = rta;
                return result;
            }
            catch (System.TimeoutException ex)
            {
                // The server may already have run the statement, so it is not sent again.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception generalEx)
            {
                throw new COMException(generalEx.GetType().FullName + "  " + generalEx.Message);
            }
        }
        #endregion


        #region "EnviarMailStmp(1239)"
        /// <summary>
        /// Same shape as EjecutarSQL, but a communication error is raised rather than retried.
        /// </summary>
        public int EnviarCorreo(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] parameters = (object[])pDataIn;
                object[] rta;
                int result = com.EnviarCorreo(parameters, out rta, out pStError);
                pDataOut = rta;
                return result;
            }

            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + this.Message);

            }
            catch (System.TimeoutException ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + this.Message);

            }
            catch (Exception generalEx)
            {
                throw new COMException(generalEx.GetType().FullName + "  " + generalEx.Message);
            }
        }
        #endregion
        #endregion
        #endregion
        #endregion
        #endregion

        /// <summary>
        /// Leaves com null. Callers must call Set_Appserver before any forwarded method.
        /// </summary>
        public KSlSelca()
        {
        }

        #region "Inicializa Server"
        /// <summary>
        /// Rebuilds the channel and logs in again, using the state kept by Set_Appserver and
        /// ProgramLogin.
        /// </summary>
        private void InicializaServer()
        {
            // Passing the stored values back through Set_Appserver rewrites the same fields and
            // replaces com with a new channel.
            Set_Appserver(g_valueA, g_valueB);
            // A login result of 1 is treated as a failed re-login, and its error text is raised to
            // the COM caller. A CommunicationException or TimeoutException during this login is
            // caught inside ProgramLogin and returns 0, so it does not stop the retry or the
            // error that follows.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        #endregion

        #region "Set_appserver"
        /// <summary>
        /// Stores both values for later rebuilds. They are passed unchanged to ServiceWrapper,
        /// whose Channel becomes com.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            this.com = new ServiceWrapper<KSlSelcaBD.ServiceReference.IKSlSelcaWCF>(valueA, valueB).Channel;
        }
        #endregion

        #region "Control Eventos OnChannelFaulted"
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        #endregion

        #region "IDisposable Dispose"
        /// <summary>
        /// The null check covers Dispose being called before Set_Appserver.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {
                // WCF's Close throws on a faulted channel, so a faulted channel is aborted
                // instead. Any other state is closed.
                if (((System.ServiceModel.IClientChannel)(this.com)).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)(this.com)).Abort();
                }
                else
                {
                    ((System.ServiceModel.IClientChannel)(this.com)).Close();
                }
            }
        }
        #endregion



    }



}
