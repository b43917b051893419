/*
 * Runs one client session against an application server whose address and service name come from
 * the command line. It logs in first, and if the login code is not 0 it disposes the bridge and
 * stops. Otherwise it prints the server date and runs three SQL statements in order: create a
 * table, insert two rows through positional parameters, and select them. It then reads the whole
 * table through AS_GetRecords and disposes the bridge.
 */
using System;
using ClientBridge;

namespace Example
{
    /// <summary>
    /// Ejemplo de cliente: Example.exe IP[:Puerto] Servicio Login Clave
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            AppServerBridge bridge = new AppServerBridge();
            bridge.Set_Appserver(args[0], args[1]);

            object dataout;
            string txtError;
            int iResp = bridge.ProgramLogin(new object[] { "EJEMPLO", args[2], args[3], "", "" }, out dataout, out txtError);
            Console.WriteLine("ProgramLogin: " + iResp + " " + txtError);
            if (iResp != 0)
            {
                bridge.Dispose();
                return;
            }

            Console.WriteLine("BuscarFechaServidor: " + bridge.BuscarFechaServidor());

            string[] sqls = { "create table if not exists ejemplo (codigo integer primary key, nombre text)",
                              "insert or replace into ejemplo values (?, ?), (?, ?)",
                              "select * from ejemplo" };
            object[][] valores = { new object[0], new object[] { 1, "uno", 2, "dos" }, new object[0] };
            for (int i = 0; i < sqls.Length; i++)
            {
                // Each statement gets an array with the SQL at index 2 and its values from index 4
                // on. The insert builds 8 elements, with 1, "uno", 2 and "dos" at indexes 4 to 7,
                // and leaves the other slots null.
                object[] datain = new object[4 + valores[i].Length];
                datain[2] = sqls[i];
                valores[i].CopyTo(datain, 4);
                iResp = bridge.EjecutarSQL(datain, out dataout, out txtError);
                Console.WriteLine("EjecutarSQL " + sqls[i] + ": " + iResp + " " + txtError + " " + ((object[])dataout)[0]);
            }

            int recsOut;
            object parametros = DBNull.Value;
            object ownerData = null;
            // The tests pass the same values to read every row of a table: count -1, a null
            // command text and DBNull parameters.
            object registros = bridge.AS_GetRecords("ejemplo", -1, out recsOut, 0, null, ref parametros, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + recsOut + " filas");
            Console.WriteLine(registros);

            bridge.Dispose();
        }
    }
}
