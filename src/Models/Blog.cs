/*
 * Carries a blog as read from JSON under lower-case keys; IsActive and Removed arrive as strings,
 * not booleans, and Post keeps this object out of SQLite.
 */
using Newtonsoft.Json;

namespace LandeVel.Models
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class Blog
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("link")]
        public string Link { get; set; }

        [JsonProperty("isActive")]
        public string IsActive { get; set; }

        [JsonProperty("removed")]
        public string Removed { get; set; }
    }
}
