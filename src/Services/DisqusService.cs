/*
 * Builds the HTML of a Disqus comment thread for one post. AddParameters must run first: it copies
 * the post's title, link and blog-based short name into the public Disqus field, and GetContent
 * then reads that field. GetContent loads an embedded HTML template, darkens its white background
 * when DarkMode is on, and writes the three values in as quoted script strings.
 */
using LandeVel.Helpers;
using LandeVel.Models;
using LandeVel.Services.Interfaces;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace LandeVel.Services
{
    [Preserve(AllMembers = true)]
    public class DisqusService : IDisqusService
    {
        public Disqus Disqus = new Disqus();

        public bool DarkMode = true;

        public DisqusService(bool darkMode)
        {
            DarkMode = darkMode;
        }

        public void AddParameters(Post post)
        {
            Disqus.Title = post.Title;
            Disqus.Url = post.Link;
            Disqus.ShortName = Disqus.GetShortName(post.BlogId);
        }

        public async Task<string> GetContent()
        {
            //carrega o arquivo embedado
            Assembly assembly = typeof(LandeVel.Views.MainPage).GetTypeInfo().Assembly;
            var stream = assembly.GetManifestResourceStream("LandeVel.Resources.disqus.html");

            //ler o conteúdo
            var text = "";
            using (var reader = new StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }

            if (DarkMode)
            {
                text = text.Replace("background: rgb(255,255,255)", "background: rgb(21,21,21)");
            }

            text = text.Replace("shortname: ", "shortname: \"" + EscapeScript(Disqus.ShortName) + "\"");
            text = text.Replace("url: ", "url: \"" + EscapeScript(Disqus.Url) + "\"");
            text = text.Replace("title: ", "title: \"" + EscapeScript(Disqus.Title) + "\"");

            return text;
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so a"b becomes a\"b and the added
        /// backslash is not escaped again. A null value gives null, which the concatenation above
        /// writes as an empty string.
        /// </summary>
        private static string EscapeScript(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
