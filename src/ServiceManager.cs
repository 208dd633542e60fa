namespace CALLANIX
{
    using System;
    using System.ServiceModel;
    using CALLANIX.Common;

    /// <summary>
    /// The client's one channel to the game server.
    /// </summary>
    static class ServiceManager
    {
        static IClientService Service;

        public static event Action Disconnected = delegate { };

        /// <summary>
        /// open is handed the client's callback and answers the channel to the server.
        /// </summary>
        public static void Connect(Func<IClientServiceCallback, IClientService> open)
        {
            Service = open(new ClientServiceCallback());
        }

        public static T Execute<T>(Func<IClientService, T> func)
        {
            try
            {
                return func(Service);
            }
            catch (CommunicationException e) when (!(e is FaultException))
            {
                // A refusal (FaultException) leaves the channel open; anything else has lost it.
                Disconnected();
                throw;
            }
        }

        public static void Execute(Action<IClientService> action)
        {
            Execute<object>(service => { action(service); return null; });
        }
    }
}
