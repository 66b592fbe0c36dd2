// Does what a COM client of KSlSelca does. Usage: Example.exe HOST PORT USER PASSWORD [SQL...]
using System;
using KSlSelcaBD;

class Example
{
    static void Main(string[] args)
    {
        KSlSelca server = new KSlSelca();
        server.Set_Appserver(args[0], args[1]);
        object dataOut;
        string error;
        // USER and PASSWORD go in as a two-item array. A result of 1 means the login was refused.
        int login = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
        Console.WriteLine("ProgramLogin: " + login + " " + error);
        if (login == 1)
            return;
        Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
        // Each argument after PASSWORD runs as its own statement.
        for (int i = 4; i < args.Length; i++)
        {
            int result = server.EjecutarSQL(new object[] { args[i] }, out dataOut, out error);
            // -1 means failure and prints the error. Otherwise the output values are printed,
            // joined with " | ".
            Console.WriteLine("EjecutarSQL: " + result + " " + (result == -1 ? error : string.Join(" | ", (object[])dataOut)));
        }
        server.Dispose();
    }
}
