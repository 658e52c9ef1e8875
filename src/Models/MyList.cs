/*
 * A named list of posts for one user, kept in SQLite under the Identifier key; Posts is the stored
 * string, PostsObj is never stored or serialized, and MylistSync stays out of JSON.
 */
using Newtonsoft.Json;
using SQLite;
using System.Collections.Generic;

namespace LandeVel.Models
{
    [Preserve(AllMembers = true)]
    public class MyList
    {
        [PrimaryKey, Unique]
        public string Identifier { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Posts { get; set; } = "";

        [Ignore, JsonIgnore]
        public List<Post> PostsObj { get; set; } = new List<Post>();
        public string UserIdentifier { get; set; }
        public bool Removed { get; set; }
        [JsonIgnore]
        public bool MylistSync { get; set; }
    }
}
