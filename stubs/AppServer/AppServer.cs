// Stand-in for the application server: a small in-memory service behind the IKNmIcbdiWCF contract, so that KNmIcbdi has a real net.tcp peer here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;

using KNmIcbdiBD.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// One instance per session. Providers (named lists of byte[] data packets) and the login
    /// count are shared by all sessions.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IKNmIcbdiWCF
    {
        private static readonly Dictionary<string, List<byte[]>> providers = new Dictionary<string, List<byte[]>>();
        private static int logins;
        private string user;
        private object empresa;

        public static ServiceHost Start(int port)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IKNmIcbdiWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/IKNmIcbdiWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8731;
            ServiceHost host = Start(port);
            Console.WriteLine("Application server stand-in on net.tcp://localhost:" + port + "/IKNmIcbdiWCF (Enter stops it)");
            // Without a console (started in the background) it runs until the process is ended.
            if (Console.ReadLine() == null)
            {
                Thread.Sleep(Timeout.Infinite);
            }
            host.Close();
        }

        private void Check()
        {
            if (user == null)
            {
                throw new FaultException("Session not logged in");
            }
        }

        /// <summary>
        /// The provider's records; the caller holds the providers lock.
        /// </summary>
        private List<byte[]> Provider(string name)
        {
            Check();
            List<byte[]> records;
            if (!providers.TryGetValue(name, out records))
            {
                throw new FaultException("Unknown provider " + name);
            }
            return records;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Check();
            lock (providers)
            {
                if (!providers.ContainsKey(ProviderName))
                {
                    providers[ProviderName] = new List<byte[]>();
                }
                providers[ProviderName].Add((byte[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (providers)
            {
                List<byte[]> records = Provider(ProviderName);
                List<byte[]> taken = Count == -1 ? records : records.Take(Count).ToList();
                RecsOut = taken.Count;
                return taken.SelectMany(r => r).ToArray();
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Check();
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Check();
            lock (providers)
            {
                return string.Join(",", providers.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (providers)
            {
                return Provider(ProviderName).Count;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            lock (providers)
            {
                List<byte[]> records = Provider(ProviderName);
                int i = Convert.ToInt32(Row);
                if (i < 0 || i >= records.Count)
                {
                    throw new FaultException("Bad row " + i);
                }
                return records[i];
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (providers)
            {
                List<byte[]> records = Provider(ProviderName);
                if (CommandText != "DELETE")
                {
                    throw new FaultException("Unknown command " + CommandText);
                }
                records.Clear();
            }
        }

        /// <summary>
        /// pDataIN = { user, password, … }. An empty or missing password is refused with 1.
        /// </summary>
        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Password required";
                return 1;
            }
            user = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { user, Interlocked.Increment(ref logins) };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Check();
            pDataOUT = pDataIN.Reverse().ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Check();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Check();
            Console.WriteLine("Program ended: " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Check();
            pDataOUT = pArrPrograma.Select(p => (object)(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, p + ".exe") + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Check();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Check();
            empresa = pDataIN[0];
        }

        /// <summary>
        /// pDataIN = { sql }. An empty text is refused with 1.
        /// </summary>
        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Check();
            pDataOUT = null;
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Empty SQL text";
                return 1;
            }
            pDataOUT = new object[] { pDataIN[0], user, empresa };
            pStError = "";
            return 0;
        }
    }
}
