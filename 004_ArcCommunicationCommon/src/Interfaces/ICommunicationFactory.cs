namespace Arc.Communication.Common.Interfaces
{
    /// <summary>
    /// The communication factory is the platform independent interface to encapsulate the communication facade platform specific implementation.
    /// </summary>
    public interface ICommunicationFactory
    {
        /// <summary>
        /// Retrives the communication handler, this instance of the announcement manager works with. This instance of the scanning handlers will be the one the instance uses.
        /// </summary>
        /// <param name="channelsProvider">The channels provider.</param>
        /// <returns>The newly instancecommunication throughout the api</returns>
        ICommunicationFacade GetCommunicationHandler(ISupportedChannelsProvider channelsProvider);
    }
}
