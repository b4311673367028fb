/*
 * Connects a KBiParbi client to the server at the host and port given as the first two arguments,
 * logs in as the third, and prints the login result, its error text and the server date.
 */
using System;
using KBiParbiBD;

namespace Example
{
    /// <summary>
    /// Does what the COM client does: Example.exe HOST PORT USER.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (KBiParbi kbi = new KBiParbi())
            {
                kbi.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                int login = kbi.ProgramLogin(new object[] { args[2] }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + login + " " + error);
                Console.WriteLine("BuscarFechaServidor: " + kbi.BuscarFechaServidor());
            }
        }
    }
}
