using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel over net.tcp to the application server at net.tcp://{valueA}/{valueB},
    /// where valueA is the server's host:port and valueB the service's name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            TiposConocidos.Aplicar(factory.Endpoint);
            Channel = factory.CreateChannel();
        }
    }

    /// <summary>
    /// Mono ignores [ServiceKnownType] on synchronous operations, so an object[] carried in an
    /// object fails to serialize. Each operation's serializer is given that operation's own known
    /// types instead. Used on the client's endpoint and on the server's, before they open.
    /// </summary>
    public static class TiposConocidos
    {
        public static void Aplicar(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operacion in endpoint.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorOperacion(operacion));
            }
        }

        private class SerializadorOperacion : DataContractSerializerOperationBehavior
        {
            private readonly OperationDescription operacion;

            public SerializadorOperacion(OperationDescription operacion) : base(operacion)
            {
                this.operacion = operacion;
            }

            public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
            {
                return base.CreateSerializer(type, name, ns, operacion.KnownTypes);
            }
        }
    }
}
