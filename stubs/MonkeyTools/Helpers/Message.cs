// Stand-in for the MonkeyTools package (not served here): short messages to the user (toasts); prints `[toast] text`.
using System;

namespace MonkeyTools.Helpers
{
    public static class Message
    {
        /// <summary>Shows the text briefly.</summary>
        public static void ShortAlert(string message)
        {
            Console.WriteLine($"[toast] {message}");
        }
    }
}
