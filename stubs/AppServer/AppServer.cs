// Stand-in for the real application server that KNmKrkil talks to: hosts IKNmKrkilWCF at
// net.tcp://localhost:PORT/IKNmKrkilWCF, prints one line for each call, and answers from what
// the call and its session sent. Run: mono AppServer.exe PORT
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KNmKrkilBD.ServiceReference;

namespace AppServer
{
    // Mono's WCF sends a FaultException's own message only when exception details are included.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmKrkilWCF : IKNmKrkilWCF
    {
        string user;
        List<string> providers = new List<string>();

        static void Main(string[] args)
        {
            Open(int.Parse(args[0]));
            Console.WriteLine("AppServer listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Open(int port)
        {
            ServiceHost host = new ServiceHost(typeof(KNmKrkilWCF));
            host.AddServiceEndpoint(typeof(IKNmKrkilWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/IKNmKrkilWCF");
            host.Open();
            return host;
        }

        static string Describe(object value)
        {
            if (value is object[]) return "[" + string.Join(", ", ((object[])value).Select(Describe)) + "]";
            if (value is byte[]) return "byte[" + ((byte[])value).Length + "]";
            if (value is string) return "\"" + value + "\"";
            return value == null ? "null" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        static string Print(string operation, params object[] args)
        {
            string line = operation + "(" + string.Join(", ", args.Select(Describe)) + ")";
            Console.WriteLine(line);
            return line;
        }

        /// <summary>Prints the call and refuses it when the session has not logged in.</summary>
        string Call(string operation, params object[] args)
        {
            string line = Print(operation, args);
            if (user == null) throw new FaultException("Session not logged in: " + operation);
            return line;
        }

        string CallProvider(string operation, string providerName, params object[] args)
        {
            string line = Call(operation, new object[] { providerName }.Concat(args).ToArray());
            if (!providers.Contains(providerName)) providers.Add(providerName);
            return line;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            OwnerData = CallProvider("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string line = CallProvider("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            RecsOut = Count;
            return Encoding.UTF8.GetBytes(line);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return CallProvider("AS_DataRequest", ProviderName, (object)Data);
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            return string.Join(",", providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return CallProvider("AS_GetParams", ProviderName, OwnerData);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return CallProvider("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            OwnerData = CallProvider("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            if (CommandText == "") throw new FaultException("AS_Execute: empty command text");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Print("ProgramLogin", (object)pDataIN);
            string name = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(name))
            {
                pDataOUT = new object[0];
                pStError = "Login refused: no user given";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)(pStTipUsua + "/" + pStCodUsua + "/" + p + "?" + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", (object)pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            if (pDataIN.Length > 0 && !string.IsNullOrEmpty(pDataIN[0] as string)) return 0;
            pStError = "EjecutarSQL: empty statement";
            return 1;
        }
    }
}
