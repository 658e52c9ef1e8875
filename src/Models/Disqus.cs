/*
 * Holds the fields a Disqus comment thread needs and maps each blog to its Disqus short name.
 */
namespace LandeVel.Models
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class Disqus
    {
        public string ShortName { get; set; }
        public string Url { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// Five blogs have their own short name; any other EBlogs value falls back to the same name
        /// as BLOG_QUALIDADE, so the result is never null.
        /// </summary>
        public static string GetShortName(Enums.EBlogs blogId) => blogId switch
        {
            Enums.EBlogs.BLOG_QUALIDADE         => "blogdaqualidade",
            Enums.EBlogs.BLOG_METROLOGIA        => "blogdametrologia",
            Enums.EBlogs.FERRAMENTAS_QUALIDADE  => "ferramentas-da-qualidade",
            Enums.EBlogs.QUALICAST              => "qualicast",
            Enums.EBlogs.QUALIDADE_PARA_SAUDE   => "qualidadeparasaude",
            _ => "blogdaqualidade",
        };
    }
}
