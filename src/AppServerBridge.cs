/*
 * Lets COM clients reach a remote WCF application service through this object. Each public method
 * hands its arguments to the channel in `com`, shaping COM variants into `object[]` arrays where
 * the contract needs them, and turns failures into `COMException`. Set_Appserver must run first to
 * build the channel, and ProgramLogin should run next so that its input is kept. InicializaServer
 * uses the saved connection values and login input to rebuild the channel, log in again and retry
 * a call once. Only ApplyUpdates, GetRecords and EjecutarSQL retry after a timeout;
 * AS_DataRequest, AS_GetProviderNames, AS_GetParams and AS_RowRequest retry only after a
 * communication failure, and the rest report the failure at once.
 */
using System;
using Midas;
using System.Runtime.InteropServices;    
using System.ServiceModel;
using KactusDiscovery;
using ClientBridge.ServiceReference;


namespace ClientBridge
{
    /// <summary>
    /// COM clients find the class by this ProgId and GUID, so changing either breaks existing
    /// registrations. AutoDual exposes every public method to COM, Set_Appserver and Dispose
    /// included.
    /// </summary>
    [ComVisible(true)]
    [ProgId("KNmRpsuiBD.KNmRpsui")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("7E741856-33F9-4AD0-A596-E8E53F39264E")]
    public class AppServerBridge : IAppServerBridge, Midas.IAppServer, IDisposable
    {
        #region Miembros de IAppServer
 
        /// <summary>
        /// The current WCF channel. It is null until Set_Appserver runs, and each reconnect
        /// replaces it. Until then, any call fails with a NullReferenceException that the general
        /// catch wraps in a COMException.
        /// </summary>
        private IAppServerService com;
        /// <summary>
        /// The last input given to ProgramLogin, which InicializaServer sends again after a
        /// reconnect. If ProgramLogin never ran, the value sent again is null.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the outputs of the automatic re-login. Only the error text is read, and only
        /// when the login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// The connection values from the last Set_Appserver call, kept so InicializaServer can
        /// build an equal channel again.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// Aplica Delta de Filas
        /// </summary>
        /// <param name="ProviderName">Provider</param>
        /// <param name="Delta">Delta</param>
        /// <param name="MaxErrors">Máximo de Errores</param>
        /// <param name="ErrorCount"></param>
        /// <param name="OwnerData">Datos Adicionales</param>
        /// <returns>Delta con Errores balor resultado</returns>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM interop marshals as a VT_NULL
                // variant rather than VT_EMPTY.
                if (res == null)
                    return DBNull.Value;
                else
                    return res;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // FaultException derives from CommunicationException, so it has to be caught
                // first. Faults reported by the server are therefore never retried and keep only
                // the server's message.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects, logs in again and sends the same delta once more. The second call's
                // exceptions happen inside a catch block, so the sibling catches don't wrap them
                // and they reach the caller unchanged.
                InicializaServer();

                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null)
                    return DBNull.Value;
                else
                    return res;
            }
            catch (System.TimeoutException)
            {
                // For this method a timeout is handled like a lost connection: reconnect, then one
                // retry.
                InicializaServer();

                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null)
                    return DBNull.Value;
                else
                    return res;
            }
            catch (Exception ex)
            {
                // Type name and message are joined with no separator, for example
                // "System.InvalidCastException" followed directly by the message text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Busca Filas en Laapa de Datos
        /// </summary>
        /// <param name="ProviderName">Provider</param>
        /// <param name="Count"></param>
        /// <param name="RecsOut"></param>
        /// <param name="Options"></param>
        /// <param name="CommandText"></param>
        /// <param name="Params"></param>
        /// <param name="OwnerData"></param>
        /// <returns>Consulta Sql</returns>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null) CommandText = "";
            // Params becomes a non-null `object[]` for the contract. DBNull becomes {""}, a scalar
            // such as 5 becomes {5}, null becomes {null}, and an existing array is passed as it
            // is.
            if (Params is DBNull) Params = "";

            object[] args;

            if (Params is object[])
                args = (object[])Params;
            else
            {
                args = new object[1];
                args[0] = Params;
            }

            try
            {
                // args goes by ref, but whatever the service writes back into it never reaches the
                // caller.
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref args, ref OwnerData);
                // On success the caller's Params always comes back as an empty string.
                Params = "";
                return res;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The retry sends the same normalized args again after InicializaServer.
                InicializaServer();

                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref args, ref OwnerData);
                Params = "";
                return res;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();

                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref args, ref OwnerData);
                Params = "";
                return res;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Recibe parámetros de filtro de la ventana de Especial
        /// </summary>
        /// <param name="ProviderName">Provider</param>
        /// <param name="Data">Parametros de Busqueda</param>
        /// <returns>Consulta Sql</returns>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] args;
            // This cast runs outside the try. Data that is neither DBNull nor an array throws a
            // raw InvalidCastException, while null goes through as a null array.
            if (!(Data is DBNull))
                args = (object[])Data;
            else
            {
                // DBNull is sent as the one-element array {""}.
                args = new object[1];
                args[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, args);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only communication failures are retried here. A timeout below ends with the
                // inactivity message instead.
                InicializaServer();

                return com.AS_DataRequest(ProviderName, args);
            }
            catch (System.TimeoutException ex)
            {
                // The message is the exception type name followed directly by MensajeInactividad.
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Retorna Nombres de los Providers disponibles
        /// </summary>
        /// <returns>Array con Nombre de Providers</returns>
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
                // Reconnects and re-logs in, then asks once more for the provider names.
                InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Retorna Parámetros del Query por Ejecutar
        /// </summary>
        /// <param name="ProviderName">Provider</param>
        /// <param name="OwnerData">Datos Adicionales</param>
        /// <returns>Array con Datos</returns>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData passes by ref, so the caller gets the value the service returns.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // One retry after a reconnect. If it fails, the exception propagates without being
                // wrapped.
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Filas a ser procesadas por AS_ApplyUpdates
        /// </summary>
        /// <param name="ProviderName">Nombre del Provider</param>
        /// <param name="Row">Filas a Insertar o Eliminar</param>
        /// <param name="RequestType">Tipo de Operación </param>
        /// <param name="OwnerData">Datos Adicionales</param>
        /// <returns>Array con filas eliminadas o insertadas</returns>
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
                // The same row request is sent again after a reconnect.
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Ejecuta Instrucciones Sql
        /// </summary>
        /// <param name="ProviderName">Nombre del Provider</param>
        /// <param name="CommandText">Consulta Sql</param>
        /// <param name="Params">Parámetros del Query</param>
        /// <param name="OwnerData">Datos Adicionales</param>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Unlike the other AS_ methods, AS_Execute never reconnects or retries.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // A lost connection is reported with the WCF message itself, not the inactivity
                // message.
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        #region Miembros de IAppServerBridge

        /// <summary>
        /// Valida Login de Usuario
        /// </summary>
        /// <param name="p_data_in">Array [0]Código Programa [1]Login Usuario [2]Clave [3]Perfil [4]Zona Horaria</param>
        /// <param name="p_data_out">Array [0]Código Error [1]Fecha de Sistema</param>
        /// <param name="p_txtError">Descripción del Error</param>
        /// <returns>Descripción del Error</returns>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The raw input is saved before the cast, so a later reconnect replays exactly
                // what was given, even if the cast fails.
                g_data_in = p_data_in;
                object[] datain = (object[])p_data_in;
                object[] dataout;
                // A failed cast above is caught by the general catch and reported with its message
                // only, with no type name.
                int iResp = com.ProgramLogin(datain, out dataout, out p_txtError);
                p_data_out = dataout;
                return iResp;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Communication and timeout failures don't throw. The method returns 0 with a
                // boxed 0 as output and the WCF message as error text. InicializaServer therefore
                // treats such a failed re-login as success.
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
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Ejecuta Procedimiento Genérico
        /// </summary>
        /// <param name="pDataIN">Array [0]Nombre del Procedimiento [..]Parámetros</param>
        /// <param name="pDataOUT">Array [0]Código de Error [1]Datos Asociados al Error o parámetros de salida</param>
        /// <returns>Código de Error</returns>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] datain;
            // DBNull becomes {""}. The else branch casts outside the try, so any other non-array
            // value throws a raw InvalidCastException.
            if (pDataIN is DBNull)
            {
                datain = new object[1];
                datain[0] = "";
            }
            else
            {
                datain = (object[])pDataIN;
            }
            try
            {
                object[] dataout;
                int iResp = com.Generic(datain, out dataout);
                pDataOUT = dataout;
                return iResp;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Generic never retries. Both communication failures and timeouts are reported
                // with the inactivity message.
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Obtiene la Fecha del Servidor
        /// </summary>
        /// <returns>Fecha del Servidor</returns>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                // No retry. From here on the messages join the type name and the text with two
                // spaces.
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Acutaliza estaba de Salidas del Usuario
        /// </summary>
        /// <param name="pStCodProg">Código del Programa de Salida</param>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // A failure is only reported; the exit update is not resent.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Buleda Path de Ejecutable del Programa al Validar Restricciones
        /// </summary>
        /// <param name="pArrPrograma">Array [0]Código del Programa [1]Descripción del Programa [2]Path [3]Código Panel Padre [4]Orden</param>
        /// <param name="pStParams">Parámetros de Entrada al Ejecutable</param>
        /// <param name="pStTipUsua">Tipo de Usuario</param>
        /// <param name="pStCodUsua">Código del Usuario</param>
        /// <param name="pDataOUT">Array [0]Código del Programa [1]Descripción del Programa [2]Path [3]Código Panel Padre [4]Orden</param>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument comes back as a COMException
                // naming InvalidCastException.
                object[] InArray = (object[])pArrPrograma;
                object[] OutArray;
                com.BuscarPathProgramaArreglo(InArray, pStParams, pStTipUsua, pStCodUsua, out OutArray);
                pDataOUT = OutArray;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Genera RMT
        /// </summary>
        /// <param name="pDataIN">Array</param>
        /// <returns></returns>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Cast and call share one try, so a bad argument and a server failure are reported
                // the same way.
                object[] InArray = (object[])pDataIN;
                return com.GenerarRMT(InArray);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Asignar empresa a Conexion de Datos Servidor de Kactus WEB
        /// </summary>
        /// <param name="pDataIN"></param>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // This call is not replayed when InicializaServer rebuilds the channel and
                // session; only the login is.
                object[] InArray = (object[])pDataIN;
                com.AsignaEmpresa(InArray);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Ejecuta Instrucciones Sql
        /// </summary>
        /// <param name="pDataIN">Array [0]Nombre del Provider [1]Tipo de Consulta [2]Instrucion Sql [3]Parámetros con Tipos [..] Parámetros Valores</param>
        /// <param name="pDataOUT">Array [0]Dataset o Valor</param>
        /// <param name="pStError">Mensaje de Error</param>
        /// <returns>Código de Error</returns>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] datain;
            object[] dataout;
            int iResp;
            try
            {
                // The cast runs inside the try. The retry branches can't reuse datain because it
                // is not definitely assigned there.
                datain = (object[])pDataIN;
                iResp = com.EjecutarSQL(datain, out dataout, out pStError);
                pDataOUT = dataout;
                return iResp;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnect, log in again, and resend the same input once. The retry casts pDataIN
                // again, because datain is not definitely assigned in this catch.
                InicializaServer();

                datain = (object[])pDataIN;
                iResp = com.EjecutarSQL(datain, out dataout, out pStError);
                pDataOUT = dataout;
                return iResp;
            }
            catch (System.TimeoutException)
            {
                // A timeout is handled like a lost connection: reconnect, log in again and send
                // the same input once.
                InicializaServer();

                datain = (object[])pDataIN;
                iResp = com.EjecutarSQL(datain, out dataout, out pStError);
                pDataOUT = dataout;
                return iResp;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Used where a communication failure or timeout is reported instead of retried, telling
        /// the user to sign in again.
        /// </summary>
        string MensajeInactividad ="El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        #endregion

        /// <summary>
        /// Rebuilds the channel from the saved connection values, then replays the saved login
        /// input. It only works after Set_Appserver and ProgramLogin have run once.
        /// </summary>
        private void InicializaServer()
        {
            // The contract requires a session, so the new channel starts a new session and needs
            // the login below before other calls can follow.
            Set_Appserver(g_valueA, g_valueB);

            // Only a return code of 1 aborts the retry, with the server's error text. Any other
            // code, including the 0 that ProgramLogin returns after its own communication failure,
            // lets the caller go on to retry.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Must be called before any other method, because every method goes through `com`.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;

            // Every call aborts the current channel and replaces it with a new one from the given
            // values, so a reconnect does not leave the old session and its factory open.
            if (com != null)
                ((System.ServiceModel.IClientChannel)com).Abort();
            // The new channel replaces the old one for all later calls, and the retries in this
            // class depend on that.
            com = new ServiceWrapper<IAppServerService>(valueA, valueB).Channel;
        }

        /// <summary>
        /// Ends the current channel. It does nothing if Set_Appserver never ran.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted instead. A
                // healthy one is closed so its session ends normally.
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                    ((System.ServiceModel.IClientChannel)com).Abort();
                else
                    ((System.ServiceModel.IClientChannel)com).Close();
            }
        }
    }
}
