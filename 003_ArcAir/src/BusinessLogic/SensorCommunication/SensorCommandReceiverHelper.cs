namespace ArcAir.BusinessLogic.SensorCommunication
{
    /// <summary>
    /// The user id stored with audit events that a sensor command from outside the program triggered.
    /// </summary>
    public static class SensorCommandReceiverHelper
    {
        public const string ExternalUserName = "External";
    }
}
