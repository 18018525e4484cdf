// Stand-in for the back-end application server, which can't be had here: it hosts the contract
// IGatewayService on net.tcp://localhost:PORT/ and answers each call from what it received, so that a
// caller sees its own data come back. Runs under Mono: mono GatewayServer.exe PORT
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using KBiRgrupBD.ServiceReference;

namespace GatewayServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            var address = "net.tcp://localhost:" + args[0] + "/";
            var host = new ServiceHost(typeof(GatewayService));
            var endpoint = host.AddServiceEndpoint(typeof(IGatewayService), new NetTcpBinding(SecurityMode.None), address);
            foreach (var operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new ObjectArraySerializerBehavior(operation));
            }
            host.Description.Behaviors.Add(new FaultReplyBehavior());
            host.Open();
            Console.WriteLine("listening on " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>One instance per session: a session has no user until ProgramLogin succeeds.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    class GatewayService : IGatewayService
    {
        string user;

        void CheckLogin()
        {
            if (user == null) throw new FaultException("No user has logged in on this session");
        }

        object[] Echo(params object[] values)
        {
            CheckLogin();
            return new object[] { user }.Concat(values).ToArray();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var name = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            pDataOUT = pDataIN;
            if (string.IsNullOrEmpty(name))
            {
                pStError = "No user was given";
                return 1;
            }
            user = name;
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var changes = Delta as object[];
            ErrorCount = changes == null ? 0 : changes.Length;
            return Delta == null ? null : Echo(ProviderName, Delta);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RecsOut = Params.Length;
            return Echo(ProviderName, Count, Options, CommandText, Params);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Echo(ProviderName, Data);
        }

        /// <summary>A string: the contract gives this operation no known type for an array.</summary>
        public object AS_GetProviderNames()
        {
            CheckLogin();
            return user;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Echo(ProviderName, OwnerData);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Echo(ProviderName, Row, RequestType);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = Echo(ProviderName, CommandText, Params);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = Echo(pDataIN);
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            Console.WriteLine(user + ": ActualizarSalidas " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Echo(pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            Console.WriteLine(user + ": AsignaEmpresa " + string.Join(", ", pDataIN));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = Echo(pDataIN);
            pStError = "";
            return pDataIN.Length;
        }
    }

    /// <summary>
    /// Mono's service side ignores [ServiceKnownType] on synchronous operations, so object[] is added
    /// to the known types of each operation's serializer here.
    /// </summary>
    class ObjectArraySerializerBehavior : DataContractSerializerOperationBehavior
    {
        public ObjectArraySerializerBehavior(OperationDescription operation) : base(operation) { }

        public override System.Runtime.Serialization.XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, new List<Type>(knownTypes) { typeof(object[]) });
        }
    }

    /// <summary>
    /// Mono sends a fault without a RelatesTo header, which the WCF client cannot match to its request,
    /// and the session dies; this builds the fault from the exception's message and relates it.
    /// </summary>
    class FaultReplyBehavior : IServiceBehavior, IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            var messageFault = MessageFault.CreateFault(new FaultCode("Sender"), error.Message);
            fault = Message.CreateMessage(version, messageFault, "http://kactus/IKBiRgrupWCF/Fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(this);
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) { }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) { }
    }
}
