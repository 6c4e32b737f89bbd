// Does the desktop client's part: creates KNmIcbdi, logs in, saves and reads a record, asks the server's date.
// Usage: mono Example.exe HOST PORT USER PASSWORD PROVIDER TEXT
using System;
using System.Text;

using KNmIcbdiBD;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            KNmIcbdi server = new KNmIcbdi();
            server.Set_Appserver(args[0], args[1]);

            object dataOut;
            string error;
            int login = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + error);
            if (login != 0)
            {
                server.Dispose();
                return 1;
            }

            object ownerData = "";
            int errorCount;
            server.AS_ApplyUpdates(args[4], Encoding.UTF8.GetBytes(args[5]), 0, out errorCount, ref ownerData);

            int recsOut;
            object parameters = DBNull.Value;
            object records = server.AS_GetRecords(args[4], -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + recsOut + " records: " + Encoding.UTF8.GetString((byte[])records));

            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            server.Dispose();
            return 0;
        }
    }
}
