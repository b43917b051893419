// Stand-in for the application server, which cannot be had here: a plain WCF service that
// implements the bridge's contract over one in-memory SQLite database, so that ClientBridge can
// be run and tested. Usage: mono AppServer.exe <puerto> <login:clave>...
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using ClientBridge.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    /// <summary>
    /// Servicio de prueba: una instancia por sesión, una base de datos por proceso.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IAppServerService
    {
        static SqliteConnection db;
        static string[] usuarios;
        /// <summary>
        /// Login de la sesión; null hasta que ProgramLogin lo acepta.
        /// </summary>
        string login;

        static void Main(string[] args)
        {
            Iniciar(int.Parse(args[0]), args.Skip(1).ToArray());
            Console.WriteLine("AppServer escuchando en net.tcp://localhost:" + args[0] + "/KNmRpsuiWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Abre el servicio en net.tcp://localhost:puerto/KNmRpsuiWCF
        /// </summary>
        /// <param name="puerto">Puerto TCP</param>
        /// <param name="pUsuarios">Usuarios aceptados, como login:clave</param>
        /// <returns>Host abierto</returns>
        public static ServiceHost Iniciar(int puerto, params string[] pUsuarios)
        {
            lock (typeof(AppServer))
            {
                usuarios = pUsuarios;
                if (db == null)
                {
                    db = new SqliteConnection("Data Source=:memory:");
                    db.Open();
                    int filas;
                    Ejecutar("create table bitacora (login text, operacion text, valores text)", new object[0], out filas);
                }
            }
            ServiceHost host = new ServiceHost(typeof(AppServer), new Uri("net.tcp://localhost:" + puerto + "/KNmRpsuiWCF"));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), "");
            host.Open();
            return host;
        }

        /// <summary>
        /// Ejecuta sql con los valores como parámetros en orden. Retorna las filas, o null si la
        /// instrucción no da filas (filas es entonces el número de filas afectadas).
        /// </summary>
        static DataTable Ejecutar(string sql, IEnumerable<object> valores, out int filas)
        {
            lock (db)
            {
                using (SqliteCommand cmd = new SqliteCommand(sql, db))
                {
                    foreach (object valor in valores)
                        cmd.Parameters.Add(new SqliteParameter { Value = valor });
                    using (SqliteDataReader rd = cmd.ExecuteReader())
                    {
                        filas = rd.RecordsAffected;
                        if (rd.FieldCount == 0)
                            return null;
                        DataTable tabla = new DataTable("Datos");
                        tabla.Load(rd);
                        filas = tabla.Rows.Count;
                        return tabla;
                    }
                }
            }
        }

        static string Xml(DataTable tabla)
        {
            StringWriter sw = new StringWriter();
            tabla.WriteXml(sw, XmlWriteMode.WriteSchema);
            return sw.ToString();
        }

        void Sesion()
        {
            if (login == null)
                throw new FaultException("Sesión no iniciada");
        }

        void Bitacora(string operacion, IEnumerable<object> valores)
        {
            Sesion();
            int filas;
            Ejecutar("insert into bitacora values (?, ?, ?)", new object[] { login, operacion, string.Join(",", valores) }, out filas);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (usuarios.Contains(pDataIN[1] + ":" + pDataIN[2]))
            {
                login = (string)pDataIN[1];
                pDataOUT = new object[] { 0, DateTime.Now };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[] { 1 };
            pStError = "Usuario o clave incorrectos";
            return 1;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            try
            {
                int filas;
                DataTable tabla = Ejecutar((string)pDataIN[2], pDataIN.Skip(4), out filas);
                pDataOUT = new object[] { tabla == null ? (object)filas : Xml(tabla) };
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = new object[] { 0 }.Concat(pDataIN.Skip(1)).ToArray();
            return 0;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Bitacora("ActualizarSalidas", new object[] { pStCodProg });
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Bitacora("AsignaEmpresa", pDataIN);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Bitacora("GenerarRMT", pDataIN);
            return 0;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = (object[])pArrPrograma.Clone();
            pDataOUT[2] = pDataOUT[2] + " " + pStParams;
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            int filas;
            DataTable tabla = Ejecutar("select name from sqlite_master where type = 'table' order by name", new object[0], out filas);
            return string.Join(",", tabla.Rows.Cast<DataRow>().Select(r => r[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            string sql = CommandText == "" ? "select * from " + ProviderName : CommandText;
            IEnumerable<object> valores = Params.Length == 1 && "".Equals(Params[0]) ? new object[0] : Params;
            return Xml(Ejecutar(sql, valores, out RecsOut));
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            DataTable tabla = new DataTable();
            tabla.ReadXml(new StringReader((string)Delta));
            DataTable errores = tabla.Clone();
            string columnas = string.Join(", ", tabla.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            string marcas = string.Join(", ", tabla.Columns.Cast<DataColumn>().Select(c => "?"));
            foreach (DataRow fila in tabla.Rows)
            {
                try
                {
                    int filas;
                    Ejecutar("insert or replace into " + ProviderName + " (" + columnas + ") values (" + marcas + ")", fila.ItemArray, out filas);
                }
                catch (SqliteException)
                {
                    errores.ImportRow(fila);
                }
            }
            ErrorCount = errores.Rows.Count;
            return ErrorCount == 0 ? null : Xml(errores);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            int filas;
            Ejecutar(CommandText, Params == null ? new object[0] : new object[] { Params }, out filas);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            int filas;
            DataTable tabla = Ejecutar("select * from " + ProviderName + " where 0", new object[0], out filas);
            return string.Join(",", tabla.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return string.Join(",", Data);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            return Row;
        }
    }
}
