// Stand-in for the application server behind ServiceReference.IKSoSeydeWCF, which can't be had
// here. It serves the contract over net.tcp and answers each member from an in-memory SQLite
// database made from schema.sql. A result set or a delta travels as a byte[] that holds a
// DataTable's XML with its schema.
namespace AppServer
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;
    using KSoSeydeBD.ServiceReference;
    using Mono.Data.Sqlite;

    /// <summary>
    /// One instance a session, which keeps the session's user and company. Mono sends a FaultException
    /// that a member throws as an internal error, without its message, unless exception details are
    /// included in faults.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servidor : IKSoSeydeWCF
    {
        private static readonly object cerrojo = new object();
        /// <summary>
        /// The database of the process, made anew by every Abrir.
        /// </summary>
        private static SqliteConnection db;

        private string usuario;
        private string empresa;

        /// <summary>
        /// Serves on the port in args[0] until Enter, or until the process is ended.
        /// </summary>
        public static void Main(string[] args)
        {
            using (ServiceHost host = Abrir(int.Parse(args[0])))
            {
                Console.WriteLine("Servidor en net.tcp://localhost:{0}/IKSoSeydeWCF; Enter termina", args[0]);
                if (Console.ReadLine() == null)
                {
                    Thread.Sleep(Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Makes the database from schema.sql and opens the service on the port.
        /// </summary>
        public static ServiceHost Abrir(int puerto)
        {
            lock (cerrojo)
            {
                db = new SqliteConnection("Data Source=:memory:");
                db.Open();
                Consulta(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")));
            }
            ServiceHost host = new ServiceHost(typeof(Servidor));
            host.AddServiceEndpoint(typeof(IKSoSeydeWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/IKSoSeydeWCF");
            host.Open();
            return host;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            this.Sesion();
            DataTable delta = new DataTable();
            delta.ReadXml(new MemoryStream((byte[])Delta));
            string[] columnas = delta.Columns.Cast<DataColumn>().Select(c => Nombre(c.ColumnName)).ToArray();
            string sql = string.Format("INSERT OR REPLACE INTO {0} ({1}) VALUES ({2})", Nombre(ProviderName),
                string.Join(", ", columnas), string.Join(", ", columnas.Select((c, i) => "@p" + i)));
            List<string> errores = new List<string>();
            foreach (DataRow fila in delta.Rows)
            {
                try
                {
                    Correr(sql, fila.ItemArray, out _);
                }
                catch (SqliteException e)
                {
                    errores.Add(e.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : string.Join(Environment.NewLine, errores);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            this.Sesion();
            DataTable tabla = Consulta(CommandText == "" ? "SELECT * FROM " + Nombre(ProviderName) : CommandText, Params ?? new object[0]);
            while (Count >= 0 && tabla.Rows.Count > Count)
            {
                tabla.Rows.RemoveAt(tabla.Rows.Count - 1);
            }
            RecsOut = tabla.Rows.Count;
            return Paquete(tabla);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            this.Sesion();
            string lista = string.Join(", ", Data.Select((d, i) => "@p" + i));
            return Paquete(Consulta(string.Format("SELECT * FROM {0} WHERE {1} IN ({2})", Nombre(ProviderName), Primera(ProviderName), lista), Data));
        }

        public object AS_GetProviderNames()
        {
            this.Sesion();
            DataTable tablas = Consulta("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name");
            return string.Join(",", tablas.Rows.Cast<DataRow>().Select(r => r[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            this.Sesion();
            return Paquete(Vacia(ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            this.Sesion();
            return Paquete(Consulta(string.Format("SELECT * FROM {0} WHERE {1} = @p0", Nombre(ProviderName), Primera(ProviderName)), Row));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            this.Sesion();
            Consulta(CommandText, Params == null ? new object[0] : new object[] { Params });
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            DataTable tabla = Consulta("SELECT nombre FROM USUARIOS WHERE usuario = @p0 AND clave = @p1", pDataIN[0], pDataIN[1]);
            if (tabla.Rows.Count == 0)
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no validos: " + pDataIN[0];
                return 1;
            }
            this.usuario = (string)pDataIN[0];
            pDataOUT = new object[] { tabla.Rows[0][0] };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            this.Sesion();
            string sql = pDataIN[0] as string;
            DataTable tabla = string.IsNullOrEmpty(sql) ? new DataTable() : Consulta(sql, pDataIN.Skip(1).ToArray());
            pDataOUT = tabla.Rows.Count == 0 ? new object[0] : tabla.Rows[0].ItemArray.Select(v => v is DBNull ? null : v).ToArray();
            return tabla.Rows.Count;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            this.Sesion();
            Consulta("INSERT INTO SALIDAS (programa, usuario, empresa, fecha) VALUES (@p0, @p1, @p2, @p3)", pStCodProg, this.usuario, this.empresa, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            this.Sesion();
            pDataOUT = pArrPrograma.Select(p => Consulta("SELECT ruta FROM PROGRAMAS WHERE programa = @p0", p).Rows.Cast<DataRow>().Select(r => r[0]).FirstOrDefault() ?? "").ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            this.Sesion();
            DataTable id = Consulta("INSERT INTO RMT (usuario, empresa, datos) VALUES (@p0, @p1, @p2); SELECT last_insert_rowid()", this.usuario, this.empresa, string.Join("|", pDataIN));
            return Convert.ToInt32(id.Rows[0][0]);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            this.Sesion();
            this.empresa = Convert.ToString(pDataIN[0]);
        }

        /// <summary>
        /// Unlike the other members, an SQL error is answered with -1 and its message, not a fault.
        /// </summary>
        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            this.Sesion();
            pStError = "";
            try
            {
                int filas;
                DataTable tabla = Correr((string)pDataIN[0], pDataIN.Skip(1).ToArray(), out filas);
                pDataOUT = tabla.Columns.Count == 0 ? new object[0] : new object[] { Paquete(tabla) };
                return filas;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return -1;
            }
        }

        private void Sesion()
        {
            if (this.usuario == null)
            {
                throw new FaultException("La sesion no ha ingresado: llame ProgramLogin primero");
            }
        }

        private static DataTable Consulta(string sql, params object[] args)
        {
            try
            {
                return Correr(sql, args, out _);
            }
            catch (SqliteException e)
            {
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Runs sql with args as @p0, @p1, ... A query's rows come back in the table, and filas is
        /// their count; for another statement the table has no columns and filas is the rows
        /// affected.
        /// </summary>
        private static DataTable Correr(string sql, object[] args, out int filas)
        {
            lock (cerrojo)
            {
                using (SqliteCommand comando = new SqliteCommand(sql, db))
                {
                    for (int i = 0; i < args.Length; i++)
                    {
                        comando.Parameters.AddWithValue("@p" + i, args[i]);
                    }
                    using (SqliteDataReader lector = comando.ExecuteReader())
                    {
                        DataTable tabla = new DataTable("Datos");
                        if (lector.FieldCount == 0)
                        {
                            filas = lector.RecordsAffected;
                            return tabla;
                        }
                        tabla.Load(lector);
                        filas = tabla.Rows.Count;
                        return tabla;
                    }
                }
            }
        }

        private static byte[] Paquete(DataTable tabla)
        {
            MemoryStream salida = new MemoryStream();
            tabla.WriteXml(salida, XmlWriteMode.WriteSchema);
            return salida.ToArray();
        }

        private static string Nombre(string identificador)
        {
            return "\"" + identificador.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// The provider's table with its columns and no rows.
        /// </summary>
        private static DataTable Vacia(string proveedor)
        {
            return Consulta("SELECT * FROM " + Nombre(proveedor) + " WHERE 0");
        }

        /// <summary>
        /// The quoted name of the provider's first column, which AS_RowRequest and AS_DataRequest
        /// match.
        /// </summary>
        private static string Primera(string proveedor)
        {
            return Nombre(Vacia(proveedor).Columns[0].ColumnName);
        }
    }
}
