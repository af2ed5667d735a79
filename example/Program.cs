/*
 * Runs one KNmRemba session from the command line, with args holding the server as host:port, the
 * service name, the user and the password. It points the object at the server and logs in. Only
 * when ProgramLogin returns 0 does it pick company 01, send two rows to Empleados, read the rows
 * back, run a statement and ask the server's date, printing each result. The object is disposed at
 * the end.
 */
using System;
using KNmRembaBD;

namespace Example
{
    /// <summary>
    /// Plays the COM client's part: dotnet run --project example -- HOST:PORT SERVICE USER PASSWORD
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmRemba remba = new KNmRemba();
            remba.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            // User and password go in one object array; the code comes back as the return value,
            // and the server's data and error text come back in the out parameters.
            int codigo = remba.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
            Console.WriteLine("ProgramLogin: " + codigo + " " + Texto(datos) + " " + error);
            if (codigo == 0)
            {
                remba.AsignaEmpresa(new object[] { "01" });
                object owner = null;
                int errores;
                // owner is passed by ref and reused in AS_GetRecords below.
                object aplicado = remba.AS_ApplyUpdates("Empleados", new object[] { "Ana", "Luis" }, 0, out errores, ref owner);
                Console.WriteLine("AS_ApplyUpdates: " + Texto(aplicado) + " ErrorCount=" + errores);
                object parametros = DBNull.Value;
                int registros;
                // Count -1 asks for every row, because the payroll server in this document takes
                // the first Count rows only when Count >= 0.
                object filas = remba.AS_GetRecords("Empleados", -1, out registros, 0, null, ref parametros, ref owner);
                Console.WriteLine("AS_GetRecords: " + Texto(filas) + " RecsOut=" + registros);
                codigo = remba.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error);
                Console.WriteLine("EjecutarSQL: " + codigo + " " + Texto(datos) + " " + error);
                Console.WriteLine("BuscarFechaServidor: " + remba.BuscarFechaServidor());
            }
            // Dispose is reached only if none of the calls above throws.
            remba.Dispose();
        }

        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            // Nested arrays print recursively, so {"Ana", {1, 2}} becomes {Ana, {1, 2}}, and a
            // null prints as an empty string through Convert.ToString.
            return arreglo == null ? Convert.ToString(valor) : "{" + string.Join(", ", Array.ConvertAll(arreglo, Texto)) + "}";
        }
    }
}
