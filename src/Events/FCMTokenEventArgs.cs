/*
 * Hands a new push token to FCMTokenEventHandler subscribers; read-only after construction.
 */
using System;

namespace LandeVel.Events
{
    public class FCMTokenEventArgs : EventArgs
    {
        public FCMTokenEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }
}
