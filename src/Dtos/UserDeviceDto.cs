namespace LandeVel.Dtos
{
    /// <summary>
    /// The device's push token as sent to user/saveDeviceData.
    /// </summary>
    public class UserDeviceDto
    {
        public string FCMToken { get; set; }
        public string DeviceId { get; set; }
        public string UserIdentifier { get; set; }
    }
}
