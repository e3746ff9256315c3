// Plays the desktop client's part, which would create KSoSeydeBD.KSoSeyde by its ProgId through
// COM: logs in, prints the server's date and the PROGRAMAS rows.
// Arguments: host port usuario clave.
namespace Cliente
{
    using System;
    using System.Data;
    using System.IO;
    using KSoSeydeBD;

    public static class Program
    {
        public static int Main(string[] args)
        {
            KSoSeyde servidor = new KSoSeyde();
            servidor.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            int estado = servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
            if (!string.IsNullOrEmpty(error))
            {
                Console.WriteLine("Ingreso rechazado ({0}): {1}", estado, error);
                servidor.Dispose();
                return 1;
            }
            Console.WriteLine("Ingreso {0}: {1}", estado, ((object[])datos)[0]);
            Console.WriteLine("Fecha del servidor: {0}", servidor.BuscarFechaServidor());

            int filas;
            object parametros = DBNull.Value;
            object propietario = null;
            DataTable programas = new DataTable();
            programas.ReadXml(new MemoryStream((byte[])servidor.AS_GetRecords("PROGRAMAS", -1, out filas, 0, null, ref parametros, ref propietario)));
            foreach (DataRow fila in programas.Rows)
            {
                Console.WriteLine(string.Join("  ", fila.ItemArray));
            }
            servidor.Dispose();
            return 0;
        }
    }
}
