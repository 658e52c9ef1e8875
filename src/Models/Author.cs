/*
 * Describes a blog author, stored as a row in the SQLite author table and tied to one blog through
 * Blog.
 */
using SQLite;

namespace LandeVel.Models
{
    [Preserve(AllMembers = true)]
    [Table("author")]
    public class Author : BaseEntity
    {
        public Enums.EBlogs Blog { get; set; }
        private string name;

        public string Name
        {
            get => name;
            set => name = value;
        }
        public string Description { get; set; }
        public string Link { get; set; }
    }
}
