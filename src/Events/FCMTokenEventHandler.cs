namespace LandeVel.Events
{
    /// <summary>
    /// Raised when the push service hands out a new device token.
    /// </summary>
    public delegate void FCMTokenEventHandler(object sender, FCMTokenEventArgs e);
}
