namespace Microsoft.WindowsAzure.CAT.ServiceBusExplorer {

    #region Enums
    /// <summary>
    /// EntityType
    /// </summary>
    public enum EntityType {
        /// <summary>
        /// All
        /// </summary>
        All,
        /// <summary>
        /// Queue
        /// </summary>
        Queue,
        /// <summary>
        /// Topic
        /// </summary>
        Topic,
        /// <summary>
        /// Subscription
        /// </summary>
        Subscription,
        /// <summary>
        /// Rule
        /// </summary>
        Rule,
        /// <summary>
        /// RelayService
        /// </summary>
        RelayService,
        /// <summary>
        /// NotificationHub
        /// </summary>
        NotificationHub
    }

    /// <summary>
    /// DirectionType
    /// </summary>
    public enum DirectionType {
        /// <summary>
        /// Send
        /// </summary>
        Send,
        /// <summary>
        /// Receive
        /// </summary>
        Receive
    }

    /// <summary>
    /// BodyType
    /// </summary>
    public enum BodyType {
        /// <summary>
        /// Stream
        /// </summary>
        Stream = 0,
        /// <summary>
        /// String
        /// </summary>
        String = 1,
        /// <summary>
        /// Wcf
        /// </summary>
        Wcf = 2
    }

    /// <summary>
    /// ServiceBusNamespaceType
    /// </summary>
    public enum ServiceBusNamespaceType {
        /// <summary>
        /// Custom
        /// </summary>
        Custom = 0,
        /// <summary>
        /// Cloud
        /// </summary>
        Cloud = 1,
        /// <summary>
        /// OnPremises
        /// </summary>
        OnPremises = 2
    }
    #endregion
}
