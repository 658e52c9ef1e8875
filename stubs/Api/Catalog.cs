// Stand-in for the blog's web API: the posts, authors and highlights it serves, built from seed.json.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace LandeVel.Api
{
    public record BlogSeed(int Id, string Name, string Host, DateTimeOffset Newest, int EveryHours, string[][] Authors, string[] Text, int[] Seconds, string[] Titles);

    public record HighlightSeed(string Post, string Header);

    public record SeedFile(BlogSeed[] Blogs, HighlightSeed[] Highlights);

    public record AuthorJson(string Hash, string Name, string Description, string Link, int Blog);

    public record BlogJson(int Id, string Name, string Link, string IsActive, string Removed);

    /// <summary>One post of the seed; its addresses are made absolute per request ("{base}" is this server).</summary>
    public class Entry
    {
        public string Hash, Title, Slug, Link, Excerpt, Body, SearchText;
        public DateTimeOffset Date;
        public int? Seconds;
        public BlogJson Blog;
        public List<AuthorJson> Authors;

        /// <summary>Lists leave the body out: the app keeps a body only for posts downloaded and fetches it by hash to read.</summary>
        public object ToJson(string baseUrl, bool withContent = true) => new
        {
            Hash,
            Title,
            Slug,
            Link,
            Date,
            Duration = Seconds.HasValue ? TimeSpan.FromSeconds(Seconds.Value).ToString(@"mm\:ss") : null,
            Excerpt,
            Content = withContent ? Body.Replace("{base}", baseUrl) : null,
            Podcast = Seconds.HasValue ? $"{baseUrl}/media/{Hash}.wav" : null,
            Image = $"{baseUrl}/images/{Hash}.png",
            Authors,
            Blog
        };
    }

    public class Catalog
    {
        public List<Entry> Posts = new List<Entry>();
        public List<HighlightSeed> Highlights;

        public static Catalog Load(string path)
        {
            var seed = JsonSerializer.Deserialize<SeedFile>(File.ReadAllText(path), new JsonSerializerOptions(JsonSerializerDefaults.Web));
            var catalog = new Catalog { Highlights = seed.Highlights.ToList() };
            foreach (var b in seed.Blogs)
            {
                var blog = new BlogJson(b.Id, b.Name, $"https://{b.Host}/", "1", "0");
                var authors = b.Authors.Select((a, k) => new AuthorJson($"au{b.Id}{k + 1}", a[0], a[1], $"https://{b.Host}/author/{Slugify(a[0])}/", b.Id)).ToList();
                for (var i = 0; i < b.Titles.Length; i++)
                {
                    var title = b.Titles[i];
                    var slug = Slugify(title);
                    var text = b.Text[i % b.Text.Length];
                    var more = b.Text[(i + 1) % b.Text.Length];
                    var hash = $"b{b.Id}p{i + 1:00}";
                    var body = $"<p><strong>{title}</strong> &#8211; {text}</p><p><img src=\"{{base}}/images/{hash}-1.png\" alt=\"\" width=\"160\" height=\"90\" /></p><p>{more}</p>";
                    var postAuthors = new List<AuthorJson> { authors[i % authors.Count] };
                    if (i % 4 == 3 && authors.Count > 1)
                        postAuthors.Add(authors[(i + 1) % authors.Count]);
                    catalog.Posts.Add(new Entry
                    {
                        Hash = hash,
                        Title = title,
                        Slug = slug,
                        Link = $"https://{b.Host}/{slug}/",
                        Excerpt = text,
                        Body = body,
                        SearchText = WebUtility.HtmlDecode(Regex.Replace(body, "<[^>]+>", " ")).Trim(),
                        Date = b.Newest.AddHours(-b.EveryHours * i),
                        Seconds = b.Seconds?[i % b.Seconds.Length],
                        Blog = blog,
                        Authors = postAuthors
                    });
                }
            }
            catalog.Posts = catalog.Posts.OrderByDescending(p => p.Date).ToList();
            return catalog;
        }

        /// <summary>Case- and accent-insensitive match on the title and the text of the body.</summary>
        public static bool Matches(Entry post, string text) =>
            string.IsNullOrWhiteSpace(text)
            || CultureInfo.InvariantCulture.CompareInfo.IndexOf(WebUtility.HtmlDecode(post.Title) + " " + post.SearchText, text.Trim(), CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0;

        static string Slugify(string title)
        {
            var sb = new StringBuilder();
            foreach (var c in WebUtility.HtmlDecode(title).Normalize(NormalizationForm.FormD))
            {
                if (c < 128 && char.IsLetterOrDigit(c))
                    sb.Append(char.ToLowerInvariant(c));
                else if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark && sb.Length > 0 && sb[^1] != '-')
                    sb.Append('-');
            }
            return sb.ToString().Trim('-');
        }
    }
}
