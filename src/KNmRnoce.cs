/*
 * Exposes a remote data service to COM clients. Each public method forwards its arguments to a WCF
 * channel held in com and turns the channel's exceptions into COMException, so callers see only
 * COM errors. Set_Appserver must run first, because it builds the channel and keeps the two values
 * needed to rebuild it. ProgramLogin then keeps the login input. Several methods handle a
 * CommunicationException by calling InicializaServer, which rebuilds the channel and replays that
 * stored login, and then repeat the call once. COM variants arrive as object, so methods turn
 * DBNull and single values into the object[] shapes the service contract expects.
 */
using System;
using System.Runtime.InteropServices;

using System.ServiceModel;

using KNmRnoceBD.ServiceReference;

using KactusDiscovery;

namespace KNmRnoceBD
{
    /// <summary>
    /// COM clients bind to this interface by its fixed GUID, so changing the GUID, the member order
    /// or any signature breaks clients already built against it.
    /// </summary>
    [ComVisible(true),
    Guid("CD536539-E63D-4F81-8C2F-5BF08159D382")]
    public interface IKNmRnoce
    {
        /// <summary>
        /// Must be the first call on a new object, because every other member uses the channel it
        /// creates.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);

        /// <summary>
        /// Returns the server's code. When InicializaServer replays this call, a result of 1 counts
        /// as a failed login.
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
    /// AutoDual gives COM a class interface that lists every public member, including the
    /// Midas.IAppServer ones. Late-bound clients create the object through the ProgId.
    /// </summary>
    [ComVisible(true),
     ClassInterface(ClassInterfaceType.AutoDual),
     Guid("A5F198CE-9A54-45B4-AB1C-4D5F6DFBCB44"),
     ProgId("KNmRnoceBD.KNmRnoce")]

    public class KNmRnoce : IKNmRnoce, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to a service whose contract requires a session. It is null until Set_Appserver
        /// runs and is replaced on each reconnect.
        /// </summary>
        private IKNmRnoceWCF com;

        /// <summary>
        /// Appended after the exception type name in the COM error text when a call times out or,
        /// in some methods, loses its connection.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Login input kept by ProgramLogin, so that InicializaServer can log in again on a new
        /// channel with the same data.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These two receive the output of the replayed login. Only g_Txterror is read afterwards,
        /// and it becomes the COMException message when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Connection values kept so the channel can be rebuilt with the same settings.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// COM creates the object through this parameterless constructor. No channel exists until
        /// Set_Appserver is called.
        /// </summary>
        public KNmRnoce()
        {
        }

        /// <summary>
        /// Recovery step shared by the retrying methods. The channel is rebuilt first so the login
        /// goes over the new channel. The login uses whatever ProgramLogin last stored, so it
        /// restores a session only if the client logged in earlier. A result of 1 raises
        /// COMException with the server's error text. On communication and timeout errors
        /// ProgramLogin returns 0 itself, so those errors do not stop the caller's repeat here.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) throw new COMException(g_Txterror);
        }

        /// <summary>
        /// The values are stored before the channel is built, so InicializaServer can repeat this
        /// exact call.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;

            // The wrapper is built from the two values, and only its Channel is kept.
            com = new ServiceWrapper<IKNmRnoceWCF>(valueA, valueB).Channel;
        }

        /// <summary>
        /// FaultException is caught before CommunicationException because it derives from it.
        /// Errors reported by the server therefore go straight to COM and are never retried, while
        /// transport failures reconnect and repeat the call once. The repeated call runs inside a
        /// catch block, so if it fails as well, its exception leaves without being wrapped in
        /// COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object vRetorno;

            try
            {
                vRetorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned as DBNull.Value so the COM caller receives a Null
                // variant.
                if (vRetorno == null)
                    return DBNull.Value;
                return vRetorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                vRetorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (vRetorno == null)
                    return DBNull.Value;
                return vRetorno;
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                // The server may already have applied the delta, so it is not sent again.
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception extg)
            {
                // The message is prefixed by the type name with no separator, for example
                // "System.InvalidCastException" directly followed by the message text.
                throw new COMException(extg.GetType().FullName + extg.Message);
            }
        }
        /// <summary>
        /// Unlike AS_ApplyUpdates, a timeout here also reconnects and repeats the request.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object vRetorno;

            //Se implementa debido a que en el cliente se esta enviando un variant Null y en los paquetes de teléfonos móviles esta generando problemas.
            if (CommandText == null)
            {
                CommandText = "";
            }

            //Comprueba si params es nulo; si es nulo cambia su valor a vacio
            if (Params is DBNull)
                Params = "";
            // The contract takes object[], so a non-array is wrapped. Params = 5 becomes {5}, and
            // DBNull, already turned into "", becomes {""}. An existing array is passed as is.
            object[] CParams;
            if (Params is object[])
            {
                CParams = (object[])Params;
            }
            else
            {
                CParams = new object[1];
                CParams[0] = Params;
            }

            try
            {
                vRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref CParams, ref OwnerData);
                // The array the service returns through ref CParams is not copied into Params, so
                // the caller always gets "" back after a successful call.
                Params = "";
                return vRetorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                vRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref CParams, ref OwnerData);
                Params = "";
                return vRetorno;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                vRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref CParams, ref OwnerData
                );
                Params = "";
                return vRetorno;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Reconnects and repeats once on a lost connection. A timeout is reported without a retry,
        /// and the channel is left as it is.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            //Se cambia el DBnull por un arreglo vacio, debido a que pasar DBnull genera error en la Base de datos.
            object[] CData;
            // Any value that is neither DBNull nor object[] fails this cast before the try, so
            // InvalidCastException reaches the caller unwrapped. A null passes the test and is
            // sent as a null array.
            if (!(Data is DBNull))
            {
                CData = (object[])Data;
            }
            else
            {
                CData = new object[1];
                CData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, CData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, CData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Same reconnect-and-repeat-once pattern as AS_DataRequest, with no arguments to adapt.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// OwnerData travels by ref, so whatever the server writes into it reaches the COM caller.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row is sent as a plain object, and the contract's known type object[] lets an array
        /// travel through it.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// The only AS_ method with no reconnect. A lost connection is reported to COM with the
        /// channel's own message, and the channel is not rebuilt.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {

            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException eco)
            {
                throw new COMException(eco.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// The input is stored before the call, so even a failed login becomes the data
        /// InicializaServer replays. The cast accepts an object[] or null. Any other value throws
        /// InvalidCastException, which is wrapped below with its bare message.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] datosout;
                int retorno = com.ProgramLogin((object[])p_data_in, out datosout, out p_txtError);
                p_data_out = datosout;
                return retorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException eco)
            {
                // Communication and timeout failures return 0, with the exception text in
                // p_txtError and a boxed 0, not an array, in p_data_out. The return code alone
                // therefore does not show that the call failed to reach the server.
                p_data_out = 0;
                p_txtError = eco.Message;
                return 0;
            }
            catch (TimeoutException et)
            {
                p_data_out = 0;
                p_txtError = et.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }

        }
        /// <summary>
        /// DBNull becomes {""}. Any other value is cast before the try, so a non-array throws
        /// InvalidCastException unwrapped. Connection and timeout failures both report the
        /// inactivity text, and neither is retried.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] _PDataIn;
            if (pDataIN is DBNull)
            {
                _PDataIn = new object[1];
                _PDataIn[0] = "";

            }
            else
            {
                _PDataIn = (object[])pDataIN;
            }
            try
            {
                object[] datosout;
                int retorno = com.Generic(_PDataIn, out datosout);
                pDataOUT = datosout;
                return retorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ec)
            {
                throw new COMException(ec.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException et)
            {
                throw new COMException(et.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }
        /// <summary>
        /// From here on the COM error text separates the type name from the message with two
        /// spaces. Neither a lost connection nor a timeout reconnects, so the channel stays in
        /// whatever state the failure left it.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }
        /// <summary>
        /// The array cast is inside the try, so a non-array argument becomes a COMException. The
        /// array the service returns is handed back as object.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] datosout;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out datosout);
                pDataOUT = datosout;

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }
        /// <summary>
        /// The int from the service is returned unchanged, and a bad argument type is wrapped like
        /// any other error.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Reconnects and repeats the call once on a lost connection. On a timeout it only
        /// reconnects and then throws, so the next call starts on a fresh channel.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {

                object[] datosout;
                int retorno = com.EjecutarSQL((object[])pDataIN, out datosout, out pStError);
                pDataOUT = datosout;
                return retorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Reconnecting and logging in again come before the repeat, and the out values
                // come only from the repeated call.
                InicializaServer();
                object[] datosout;
                int retorno = com.EjecutarSQL((object[])pDataIN, out datosout, out pStError);
                pDataOUT = datosout;
                return retorno;
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                // The server may already have run the statement, so it is not run again.
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        { }

        /// <summary>
        /// A faulted channel is aborted because Close on a faulted WCF channel throws. Otherwise
        /// Close ends the session normally. The channel object is used as an IClientChannel, which
        /// WCF channel proxies implement.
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
    }
}
