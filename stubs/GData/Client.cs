// Stand-in for Google's GData client library (Google.GData.Client), which NuGet does not serve: only the
// members that YouTuBeCom calls. The sign-in here is a plain stand-in that signs in nowhere.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Xml.Linq;

namespace Google.GData.Client
{
  public static class ServiceNames
  {
    public const string YouTube = "youtube";
  }

  // Signs in nowhere: it only adds the developer key and the login name to each request.
  public abstract class Authenticator
  {
    public string DeveloperKey = "";
    internal string LoginName = "";

    internal void ApplyAuthenticationToRequest(HttpWebRequest request)
    {
      request.Headers["X-GData-Key"] = "key=" + DeveloperKey;
      request.Headers["X-GData-User"] = LoginName;
    }
  }

  public class ClientLoginAuthenticator : Authenticator
  {
    public ClientLoginAuthenticator(string applicationName, string serviceName, string userName, string password)
    {
      LoginName = userName;
    }
  }

  public class AtomLink
  {
    public string Rel = "";
    internal string HRef;

    public AtomLink(string href)
    {
      HRef = href;
    }
  }

  public class AtomEntry
  {
    public List<AtomLink> Links = new List<AtomLink>();
    internal MediaFileSource MediaSource;
    // The entry's own elements beside the links, written into the posted Atom entry
    internal XElement Content;
  }

  public class MediaFileSource
  {
    internal string FileName;
    internal string ContentType;

    public MediaFileSource(string fileName, string contentType)
    {
      FileName = fileName;
      ContentType = contentType;
    }

    // A new read stream on each call; the file stays open for other readers.
    public Stream GetDataStream()
    {
      return new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
    }

    public static string GetContentTypeForFileName(string fileName)
    {
      switch (Path.GetExtension(fileName).ToLowerInvariant())
      {
        case ".avi":
          return "video/x-msvideo";
        case ".mov":
          return "video/quicktime";
        case ".mp4":
        case ".m4v":
          return "video/mp4";
        case ".mpg":
        case ".mpeg":
          return "video/mpeg";
        case ".wmv":
          return "video/x-ms-wmv";
        case ".flv":
          return "video/x-flv";
        case ".3gp":
          return "video/3gpp";
        case ".mkv":
          return "video/x-matroska";
        case ".webm":
          return "video/webm";
        default:
          return "application/octet-stream";
      }
    }
  }

  public delegate void AsyncOperationProgressEventHandler(object sender, AsyncOperationProgressEventArgs e);

  public class AsyncOperationProgressEventArgs : EventArgs
  {
    public readonly long Position;
    public readonly Uri Uri;
    public readonly string HttpVerb;

    public AsyncOperationProgressEventArgs(long position, Uri uri, string httpVerb)
    {
      Position = position;
      Uri = uri;
      HttpVerb = httpVerb;
    }
  }

  public delegate void AsyncOperationCompletedEventHandler(object sender, AsyncOperationCompletedEventArgs e);

  public class AsyncOperationCompletedEventArgs : AsyncCompletedEventArgs
  {
    public AsyncOperationCompletedEventArgs(Exception error, bool cancelled, object userState)
      : base(error, cancelled, userState)
    {
    }
  }
}
