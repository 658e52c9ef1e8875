namespace LandeVel.Dtos
{
    /// <summary>
    /// The user's preferences; the post lists are hashes joined as "hash::".
    /// </summary>
    public class UserPreferenceDto
    {
        public bool QualityBlog { get; set; }
        public bool QualityTools { get; set; }
        public bool QualityForHealth { get; set; }
        public bool MetrologyBlog { get; set; }
        public bool NewArticles { get; set; }
        public bool NewPodcasts { get; set; }
        public bool NewVideos { get; set; }
        public bool DarkMode { get; set; }
        public string DownloadPosts { get; set; }
        public string FavoritePosts { get; set; }
        public string ReadPosts { get; set; }
    }
}
