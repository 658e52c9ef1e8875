/*
 * Plain data for a featured item: the post it points to, its display text, link and image, an
 * active flag, and Registration and LastModified timestamps.
 */
using System;

namespace LandeVel.Models
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class Highlight
    {        
        public Post Post { get; set; }
        public string Header { get; set; }
        public string Content { get; set; }
        public string Link { get; set; }
        public string ImageUrl { get; set; }
        public bool IsActive { get; set; }
        public DateTimeOffset Registration { get; set; }
        public DateTimeOffset LastModified { get; set; }
    }
}
