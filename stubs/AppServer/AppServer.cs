// Stand-in for the remote application server, which can't be had here: it hosts the contract
// IKNmRnoceWCF over net.tcp and answers each call from what it is sent and from one SQLite database
// in memory. Start: AppServer.exe host:port service-name; it runs until its input ends.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;
using Mono.Data.Sqlite;

using KNmRnoceBD.ServiceReference;

using KactusDiscovery;

namespace AppServer
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class Servidor : IKNmRnoceWCF
    {
        private static readonly object bloqueo = new object();
        private static readonly SqliteConnection conexion = Crear();

        // One instance per session: the logged-in user and the company.
        private string usuario;
        private object empresa;

        public static void Main(string[] args)
        {
            ServiceHost host = Abrir(args[0], args[1]);
            Console.WriteLine("Escuchando en net.tcp://" + args[0] + "/" + args[1]);
            while (Console.ReadLine() != null)
            {
            }
            host.Close();
        }

        public static ServiceHost Abrir(string valueA, string valueB)
        {
            ServiceHost host = new ServiceHost(typeof(Servidor));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKNmRnoceWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://" + valueA + "/" + valueB);
            TiposConocidos.Aplicar(endpoint);
            host.Open();
            return host;
        }

        private static SqliteConnection Crear()
        {
            SqliteConnection c = new SqliteConnection("Data Source=:memory:");
            c.Open();
            using (SqliteCommand cmd = new SqliteCommand("CREATE TABLE programas (codigo, ruta); CREATE TABLE salidas (programa, usuario)", c))
            {
                cmd.ExecuteNonQuery();
            }
            return c;
        }

        /// <summary>
        /// Runs sql with its values as @p1, @p2, ... and returns at most max rows (all when max is
        /// negative), each an object[] with null for DBNull.
        /// </summary>
        private static object[] Filas(string sql, object[] valores, int max = -1)
        {
            lock (bloqueo)
            {
                using (SqliteCommand cmd = new SqliteCommand(sql, conexion))
                {
                    for (int i = 0; valores != null && i < valores.Length; i++)
                        cmd.Parameters.AddWithValue("@p" + (i + 1), valores[i] ?? DBNull.Value);
                    List<object> filas = new List<object>();
                    using (SqliteDataReader lector = cmd.ExecuteReader())
                    {
                        while ((max < 0 || filas.Count < max) && lector.Read())
                        {
                            object[] fila = new object[lector.FieldCount];
                            lector.GetValues(fila);
                            filas.Add(Array.ConvertAll(fila, v => v is DBNull ? null : v));
                        }
                    }
                    return filas.ToArray();
                }
            }
        }

        private static string Tabla(string provider)
        {
            return "\"" + provider.Replace("\"", "\"\"") + "\"";
        }

        private static object[] Columna(object[] filas, int indice)
        {
            return Array.ConvertAll(filas, f => ((object[])f)[indice]);
        }

        private void Sesion()
        {
            if (usuario == null)
                throw new FaultException("No hay un usuario conectado en esta sesión");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(user))
            {
                pDataOUT = new object[0];
                pStError = "Usuario no informado";
                return 1;
            }
            usuario = user;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            object[] valores = new object[pDataIN.Length - 1];
            Array.Copy(pDataIN, 1, valores, 0, valores.Length);
            try
            {
                pDataOUT = Filas((string)pDataIN[0], valores);
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }

        /// <summary>
        /// The contract declares no known types for this operation, so the names travel as one
        /// string, separated by commas.
        /// </summary>
        public object AS_GetProviderNames()
        {
            Sesion();
            return string.Join(",", Columna(Filas("SELECT name FROM sqlite_master WHERE type = 'table'", null), 0));
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            List<object> fallidas = new List<object>();
            foreach (object fila in (object[])Delta)
            {
                object[] valores = (object[])fila;
                string[] nombres = new string[valores.Length];
                for (int i = 0; i < valores.Length; i++)
                    nombres[i] = "@p" + (i + 1);
                try
                {
                    Filas("INSERT INTO " + Tabla(ProviderName) + " VALUES (" + string.Join(", ", nombres) + ")", valores);
                }
                catch (SqliteException)
                {
                    fallidas.Add(fila);
                }
            }
            ErrorCount = fallidas.Count;
            return fallidas.Count == 0 ? null : fallidas.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            object[] filas = string.IsNullOrEmpty(CommandText) ? Filas("SELECT * FROM " + Tabla(ProviderName), null, Count) : Filas(CommandText, Params, Count);
            RecsOut = filas.Length;
            return filas;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            Filas(CommandText, Params as object[] ?? new object[] { Params });
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            return Columna(Filas("PRAGMA table_info(" + Tabla(ProviderName) + ")", null), 1);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            object clave = Row is object[] ? ((object[])Row)[0] : Row;
            string primera = (string)((object[])AS_GetParams(ProviderName, ref OwnerData))[0];
            object[] filas = Filas("SELECT * FROM " + Tabla(ProviderName) + " WHERE " + Tabla(primera) + " = @p1", new object[] { clave }, 1);
            return filas.Length == 0 ? null : filas[0];
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return Data;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            List<object> salida = new List<object> { usuario, empresa };
            salida.AddRange(pDataIN);
            pDataOUT = salida.ToArray();
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Filas("INSERT INTO salidas (programa, usuario) VALUES (@p1, @p2)", new object[] { pStCodProg, usuario });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
            {
                object[] filas = Filas("SELECT ruta FROM programas WHERE codigo = @p1", new object[] { pArrPrograma[i] }, 1);
                pDataOUT[i] = filas.Length == 0 ? null : ((object[])filas[0])[0];
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            return pDataIN.Length;
        }
    }
}
