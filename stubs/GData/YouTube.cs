// Stand-in for the YouTube part of Google's GData client library (Google.GData.YouTube), which NuGet does not
// serve: only the members that YouTuBeCom calls.
using System.Collections.Generic;
using System.Xml.Linq;
using Google.GData.Client;
using Google.GData.Extensions.MediaRss;

namespace Google.GData.Extensions.MediaRss
{
  public class MediaCategory
  {
    internal string Term;

    public MediaCategory(string term)
    {
      Term = term;
    }
  }
}

namespace Google.YouTube
{
  public class Video
  {
    public string Title = "";
    public string Description = "";
    public string Keywords = "";
    public bool Private;
    public List<MediaCategory> Tags = new List<MediaCategory>();
    public MediaFileSource MediaSource;
    private AtomEntry m_Entry = new AtomEntry();

    // The entry that carries the video's metadata, its media and its links
    public AtomEntry YouTubeEntry
    {
      get
      {
        XNamespace media = "http://search.yahoo.com/mrss/";
        XNamespace yt = "http://gdata.youtube.com/schemas/2007";
        XElement group = new XElement(media + "group",
          new XAttribute(XNamespace.Xmlns + "media", media), new XAttribute(XNamespace.Xmlns + "yt", yt),
          new XElement(media + "title", new XAttribute("type", "plain"), Title),
          new XElement(media + "description", new XAttribute("type", "plain"), Description),
          new XElement(media + "keywords", Keywords));
        foreach (MediaCategory category in Tags)
        {
          group.Add(new XElement(media + "category", new XAttribute("scheme", "http://gdata.youtube.com/schemas/2007/categories.cat"), category.Term));
        }
        if (Private)
        {
          group.Add(new XElement(yt + "private"));
        }
        m_Entry.Content = group;
        m_Entry.MediaSource = MediaSource;
        return m_Entry;
      }
    }
  }
}
