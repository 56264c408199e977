using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Makes a session channel of contract T for the application server at host pStServidor and
    /// TCP port pStPuerto: net.tcp://pStServidor:pStPuerto/ followed by T's type name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string pStServidor, string pStPuerto)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + pStServidor + ":" + pStPuerto + "/" + typeof(T).Name));
            SerializadorTiposConocidos.Aplicar(factory.Endpoint);
            Channel = factory.CreateChannel();
        }
    }

    /// <summary>
    /// Mono's WCF does not read [ServiceKnownType]: this serializer behaviour hands each operation
    /// the types that its own attributes name. Client and server apply it before opening.
    /// </summary>
    public class SerializadorTiposConocidos : DataContractSerializerOperationBehavior
    {
        private readonly Type[] tipos;

        public SerializadorTiposConocidos(OperationDescription operacion, Type[] tipos) : base(operacion)
        {
            this.tipos = tipos;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(tipos));
        }

        public static void Aplicar(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operacion in endpoint.Contract.Operations)
            {
                Type[] tipos = operacion.SyncMethod.GetCustomAttributes(typeof(ServiceKnownTypeAttribute), false).Cast<ServiceKnownTypeAttribute>().Select(a => a.Type).ToArray();
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorTiposConocidos(operacion, tipos));
            }
        }
    }
}
