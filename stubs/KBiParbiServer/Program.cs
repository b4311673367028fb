// Stand-in for the application server, whose business and database logic can't be had here: it
// hosts ServiceReference.IKBiParbiWCF at net.tcp://localhost:PORT/IKBiParbiWCF and answers every
// call in memory from the call's own input. Data live in the process; logins live in the session.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KBiParbiBD.ServiceReference;

namespace KBiParbiServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KBiParbiWCF : IKBiParbiWCF
    {
        private static readonly ConcurrentDictionary<string, object> datos = new ConcurrentDictionary<string, object>();
        private static readonly ConcurrentDictionary<string, object> parametros = new ConcurrentDictionary<string, object>();
        public static string CodigoPrograma, Empresa;
        public static int Ingresos;
        private string usuario;

        private void ValidarSesion()
        {
            if (usuario == null)
                throw new FaultException("Debe ingresar al sistema antes de realizar esta operación");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = null;
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Debe indicar un usuario";
                return 0;
            }
            usuario = (string)pDataIN[0];
            Interlocked.Increment(ref Ingresos);
            pDataOUT = new object[] { usuario };
            return 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidarSesion();
            datos[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ValidarSesion();
            object data;
            if (!datos.TryGetValue(ProviderName, out data))
                throw new FaultException("El proveedor " + ProviderName + " no tiene datos");
            RecsOut = 1;
            return data;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidarSesion();
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            ValidarSesion();
            return string.Join(",", datos.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ValidarSesion();
            object data;
            parametros.TryGetValue(ProviderName, out data);
            return data;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ValidarSesion();
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidarSesion();
            parametros[ProviderName] = Params;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            ValidarSesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidarSesion();
            CodigoPrograma = pStCodProg;
            Console.WriteLine("Salida del programa " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pArrPrograma.Select(p => (object)(pStParams + "\\" + p)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidarSesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            Empresa = string.Join(",", pDataIN);
            Console.WriteLine("Empresa " + Empresa);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarSesion();
            pDataOUT = null;
            pStError = null;
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "La sentencia SQL está vacía";
                return 0;
            }
            pDataOUT = pDataIN;
            return 1;
        }
    }

    public static class Program
    {
        public static ServiceHost Abrir(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(KBiParbiWCF));
            host.AddServiceEndpoint(typeof(IKBiParbiWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + puerto + "/IKBiParbiWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            Abrir(int.Parse(args[0]));
            Console.WriteLine("KBiParbiServer escuchando en net.tcp://localhost:" + args[0] + "/IKBiParbiWCF");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
