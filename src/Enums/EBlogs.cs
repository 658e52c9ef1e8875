namespace LandeVel.Enums
{
    /// <summary>
    /// The blogs of the app; the values are the blog ids the API uses (Post.Blog.Id).
    /// </summary>
    public enum EBlogs
    {
        BLOG_QUALIDADE = 1,
        QUALICAST = 2,
        FERRAMENTAS_QUALIDADE = 3,
        BLOG_METROLOGIA = 4,
        QUALIDADE_PARA_SAUDE = 5
    }
}
