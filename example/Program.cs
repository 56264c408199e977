/*
 * Logs into the application server at the host and port given on the command line, using the given
 * user and password, and stops if the login fails. Otherwise it adds two rows to the Empleados
 * provider, reads every row back, prints the server's date and disposes the client.
 */
using System;
using KGnaniv2BD;

namespace Ejemplo
{
    /// <summary>
    /// Does the desktop client's part: mono Ejemplo.exe HOST PORT USER PASSWORD.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            KGnaniv2 servidor = new KGnaniv2();
            servidor.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            int login = servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + error);
            // Any non-zero result means the login was refused, so the client is disposed before
            // any provider call.
            if (login != 0)
            {
                servidor.Dispose();
                return;
            }
            int errores;
            object owner = null;
            object filas = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
            servidor.AS_ApplyUpdates("Empleados", filas, 0, out errores, ref owner);
            Console.WriteLine("AS_ApplyUpdates: errores " + errores);
            int leidas;
            object parametros = DBNull.Value;
            // Count -1 asks for all rows. The cast assumes the result is an array whose items are
            // rows held as object arrays.
            object[] rta = (object[])servidor.AS_GetRecords("Empleados", -1, out leidas, 0, null, ref parametros, ref owner);
            Console.WriteLine("AS_GetRecords: " + leidas + " filas");
            foreach (object[] fila in rta)
            {
                Console.WriteLine("  " + string.Join(", ", fila));
            }
            Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
            servidor.Dispose();
        }
    }
}
