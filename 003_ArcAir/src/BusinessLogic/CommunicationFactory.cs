/*
 * Supplies one shared CommunicationFacade through a lazily created singleton factory. The factory
 * instance and the facade are each created under the same static lock, so concurrent first calls
 * build only one of each.
 */
using Arc.Communication.Common;
using Arc.Communication.Common.Interfaces;

namespace ArcAir.BusinessLogic
{
    internal class CommunicationFactory : ICommunicationFactory
    {
        private static CommunicationFacade communicationFacade;
        private static readonly object @lock = new object();
        private static CommunicationFactory instance;

        private CommunicationFactory()
        {
        }

        public static ICommunicationFactory Instance
        {
            get
            {
                lock (@lock)
                {
                    if (instance == null)
                    {
                        instance = new CommunicationFactory();
                    }

                    return instance;
                }
            }
        }

        public ICommunicationFacade GetCommunicationHandler(ISupportedChannelsProvider channelsProvider)
        {
            lock (@lock)
            {
                if (communicationFacade == null)
                {
                    // Only the channels provider from the first call is used; later calls return
                    // this facade and ignore their argument.
                    communicationFacade = new CommunicationFacade(channelsProvider, new DevicesScanner(Logging.LoggingFactory.Instance), Logging.LoggingFactory.Instance);
                }

                return communicationFacade;
            }
        }
    }
}
