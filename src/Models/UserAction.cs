using Newtonsoft.Json;
using SQLite;
using System;
using Xamarin.Forms.Internals;
using LandeVel.Dtos;

namespace LandeVel.Models
{
    /// <summary>
    /// Represents a user action regarding a post
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    [Table("userAction")]
    public class UserAction
    {
        /// <summary>
        /// Fields behind the mapped properties; SQLite-net reads and writes the public properties.
        /// </summary>
        private string identifier;
        private string userIdentifier;
        private double playbackTime;
        private string postHash;

        /// <summary>
        /// Identifier of user's action
        /// </summary>
        [PrimaryKey, Unique]
        public string Identifier
        {
            get => this.identifier;
            set => this.identifier = value;
        }

        /// <summary>
        /// Identifier of user that made the action
        /// </summary>
        public string UserIdentifier
        {
            get => this.userIdentifier;
            set => this.userIdentifier = value;
        }

        /// <summary>
        /// Gets or sets the user.
        /// </summary>
        /// <value>The user.</value>
        [Ignore]
        public UserDto User { get; set; }

        /// <summary>
        /// Hash of the post that has been acted in
        /// </summary>
        public string PostHash
        {
            get => this.postHash;
            set => this.postHash = value;
        }

        /// <summary>
        /// Gets or sets the post.
        /// </summary>
        /// <value>The post.</value>
        [Ignore]
        public Post Post { get; set; }

        /// <summary>
        /// The date the post was read
        /// </summary>
        public DateTimeOffset? DateRead { get; set; }

        /// <summary>
        /// The date the post was downloaded
        /// </summary>
        public DateTimeOffset? DateDownloaded { get; set; }

        /// <summary>
        /// The date the post was removed from the device
        /// </summary>
        public DateTimeOffset? DateRemovedFromDevice { get; set; }

        /// <summary>
        /// The date the post was favored
        /// </summary>
        public DateTimeOffset? DateFavored { get; set; }

        /// <summary>
        /// The date the post was removed from the favorites
        /// </summary>
        public DateTimeOffset? DateRemovedFromFavorites { get; set; }

        /// <summary>
        /// Whether or not the record in the server is updated and does not require syncing
        /// </summary>
        [JsonIgnore]
        public bool Sync { get; set; }

        /// <summary>
        /// The time of playback
        /// </summary>
        public double PlaybackTime
        {
            get => this.playbackTime;
            set => this.playbackTime = value;
        }
    }
}
