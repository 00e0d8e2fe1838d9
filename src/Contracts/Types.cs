namespace Cyretix.As.Oib.DisplayService.Contracts.Data.Types
{
    /// <summary>
    /// How the operator at a viewer acknowledges a message.
    /// </summary>
    public enum AcknowledgementType
    {
        OkNotAcknowledge,
        OkAcknowledge,
        YesNo
    }

    /// <summary>
    /// NoSet is valid only on updates, where it leaves the severity unchanged.
    /// </summary>
    public enum SeverityLevel
    {
        NoSet,
        Hint,
        Information,
        Warning,
        Error
    }

    /// <summary>
    /// Tells the service how to find the viewers of a message.
    /// </summary>
    public enum ViewerIdentification
    {
        ViewerRegistrations,
        StationPath,
        LinePathFirstStation,
        LinePathAllStations,
        LinePathNoStations
    }
}
