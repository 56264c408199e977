// Stand-in for the WCF application server, which can't be had here: it hosts the project's
// IKGnaniv2WCF contract with one service instance per session, a login check, an in-memory
// provider store shared by all sessions, and echoes of what the other operations receive.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KGnaniv2BD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            ServiceHost host = Iniciar(args[0], args[1]);
            Console.WriteLine("Escuchando en " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the service at the address that ServiceWrapper makes from the same host and port.
        /// </summary>
        public static ServiceHost Iniciar(string host, string puerto)
        {
            ServiceHost servicio = new ServiceHost(typeof(ServidorAplicaciones));
            var endpoint = servicio.AddServiceEndpoint(typeof(IKGnaniv2WCF), new NetTcpBinding(SecurityMode.None), "net.tcp://" + host + ":" + puerto + "/" + typeof(IKGnaniv2WCF).Name);
            SerializadorTiposConocidos.Aplicar(endpoint);
            servicio.Open();
            return servicio;
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorAplicaciones : IKGnaniv2WCF
    {
        private static readonly Dictionary<string, List<object>> proveedores = new Dictionary<string, List<object>>();

        // What the calls below received, kept where a test can read it.
        public static object[] Consulta;
        public static string Salidas;
        public static object[] Empresa;

        private string usuario;

        private void RequiereLogin()
        {
            if (usuario == null)
            {
                throw new FaultException("Debe iniciar sesión antes de llamar al servidor");
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o clave vacíos: acceso denegado";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            RequiereLogin();
            lock (proveedores)
            {
                if (!proveedores.ContainsKey(ProviderName))
                {
                    proveedores[ProviderName] = new List<object>();
                }
                proveedores[ProviderName].AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RequiereLogin();
            Consulta = new object[] { CommandText, Params };
            lock (proveedores)
            {
                List<object> filas;
                proveedores.TryGetValue(ProviderName, out filas);
                object[] rta = (filas ?? new List<object>()).Take(Count == -1 ? int.MaxValue : Count).ToArray();
                RecsOut = rta.Length;
                return rta;
            }
        }

        public object AS_GetProviderNames()
        {
            RequiereLogin();
            lock (proveedores)
            {
                // The operation names no known type, so the names travel as one comma-separated string.
                return string.Join(",", proveedores.Where(p => p.Value.Count > 0).Select(p => p.Key));
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            RequiereLogin();
            return new object[] { ProviderName, Data };
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            RequiereLogin();
            return new object[] { ProviderName, OwnerData };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            RequiereLogin();
            return new object[] { ProviderName, Row, RequestType, OwnerData };
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            RequiereLogin();
            Params = new object[] { ProviderName, CommandText, Params };
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            RequiereLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            RequiereLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            RequiereLogin();
            Salidas = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            RequiereLogin();
            pDataOUT = new object[] { pArrPrograma, pStParams, pStTipUsua, pStCodUsua };
        }

        public int GenerarRMT(object[] pDataIN)
        {
            RequiereLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            RequiereLogin();
            Empresa = pDataIN;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            RequiereLogin();
            pDataOUT = pDataIN;
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "La sentencia SQL está vacía";
                return 1;
            }
            pStError = "";
            return 0;
        }
    }
}
