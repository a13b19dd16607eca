namespace Microsoft.WindowsAzure.CAT.ServiceBusExplorer {
    #region Delegates

    /// <summary>
    /// WriteToLogDelegate
    /// </summary>
    /// <param name="message"></param>
    /// <param name="async"></param>
    public delegate void WriteToLogDelegate(string message, bool async = true);

    /// <summary>
    /// UpdateStatisticsDelegate
    /// </summary>
    /// <param name="messageNumber"></param>
    /// <param name="elapsedMilliseconds"></param>
    /// <param name="direction"></param>
    public delegate void UpdateStatisticsDelegate(long messageNumber, long elapsedMilliseconds, DirectionType direction);
    #endregion
}
