// Does what a COM client of KNmKrkilBD.KNmKrkil does: connect, log in, fetch records, run SQL,
// ask the server's date, release. Run: mono Example.exe HOST PORT USER
using System;
using System.Runtime.InteropServices;
using System.Text;
using KNmKrkilBD;

class Program
{
    static int Main(string[] args)
    {
        // server implements both interfaces, so com and midas below are the same object seen
        // through each.
        KNmKrkil server = new KNmKrkil();
        IAppServerCom com = server;
        Midas.IAppServer midas = server;
        try
        {
            // Host and port come from args[0] and args[1]. Too few arguments throw
            // IndexOutOfRangeException, which the catch does not take, though the finally still
            // disposes server.
            com.Set_Appserver(args[0], args[1]);

            object dataOut;
            string error;
            int login = com.ProgramLogin(new object[] { args[2] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + string.Join(",", (object[])dataOut) + " " + error);
            // A result of 1 ends the run with exit code 1 before any other call.
            if (login == 1) return 1;

            int recsOut;
            object parameters = new object[] { args[2] };
            object ownerData = "";
            // parameters and ownerData are passed by ref, so the call may replace them. They are
            // not read again here.
            object packet = midas.AS_GetRecords("dsUsuarios", -1, out recsOut, 0, "SELECT * FROM USUARIOS WHERE USUARIO = :p", ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + recsOut + " " + Encoding.UTF8.GetString((byte[])packet));

            int sql = com.EjecutarSQL(new object[] { "UPDATE USUARIOS SET ACTIVO = 'S'" }, out dataOut, out error);
            Console.WriteLine("EjecutarSQL: " + sql + " " + string.Join(",", (object[])dataOut) + " " + error);

            Console.WriteLine("BuscarFechaServidor: " + com.BuscarFechaServidor());
            return 0;
        }
        catch (COMException ex)
        {
            Console.WriteLine(ex.Message);
            return 1;
        }
        finally
        {
            // Runs on every exit from the try, including the early return and a caught
            // COMException, so server is disposed on each path.
            server.Dispose();
        }
    }
}
