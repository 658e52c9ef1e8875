// Stand-in for the MonkeyTools package (not served here): general helpers.
using System;

namespace MonkeyTools.Helpers
{
    public static class Util
    {
        /// <summary>A new unique identifier (a GUID), e.g. for records shared with a server.</summary>
        public static string GetIdentifier()
        {
            return Guid.NewGuid().ToString();
        }
    }
}
