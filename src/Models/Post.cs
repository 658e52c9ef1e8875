/*
 * Maps a blog post, including podcast entries with Podcast and Duration, both to the SQLite posts
 * table and to JSON. Authors and Blog are never stored in SQLite, while BlogId and CompressImage
 * are stored but never serialized; IsPlaying is neither. The repositories filter and sort on
 * BlogId, Date, Hash, Slug and AuthorHash.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;

namespace LandeVel.Models
{
    [Preserve(AllMembers = true)]
    [Table("posts")]
    public class Post : BaseEntity
    {
        private string title;
        public string Title
        {
            get => title;
            set => title = value;
        }

        private string link;
        public string Link
        {
            get => link;
            set => link = value;
        }

        private string slug;
        public string Slug
        {
            get => slug;
            set => slug = value;
        }

        public string Duration { get; set; }

        private DateTimeOffset date;
        public DateTimeOffset Date
        {
            get => date;
            set => date = value;
        }

        public string Content { get; set; }

        private string excerpt;
        public string Excerpt
        {
            get => excerpt;
            set => excerpt = value;
        }

        public string Podcast { get; set; }
        public string Image { get; set; }
        [JsonIgnore]
        public string CompressImage { get; set; }
        public long PlaybackTime { get; set; }
        public bool IsNew { get; set; }

        private string _authorHash;
        public string AuthorHash
        {
            get => _authorHash;
            set => _authorHash = value;
        }

        [Ignore]
        public List<Author> Authors { get; set; }

        [Ignore, JsonProperty("blog")]
        public Blog Blog { get; set; }

        /// <summary>
        /// Stored for queries: GetPosts and GetPodcasts split rows on whether this equals
        /// QUALICAST, so it must be set before saving, since JSON never fills it.
        /// </summary>
        [JsonIgnore]
        public Enums.EBlogs BlogId { get; set; }

        private bool _isPlaying;

        /// <summary>
        /// Only this setter goes through SetProperty from BaseEntity; every other setter here
        /// assigns its field directly.
        /// </summary>
        [Ignore, JsonIgnore]
        public bool IsPlaying
        {
            get => _isPlaying;
            set => SetProperty(ref _isPlaying, value);
        }
    }
}
