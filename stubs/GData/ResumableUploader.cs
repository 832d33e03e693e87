// Stand-in for the resumable uploader of Google's GData client library, which NuGet does not serve: only the
// members that YouTuBeCom calls, doing the upload for real over HttpWebRequest (so through
// WebRequest.DefaultWebProxy).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Google.GData.Client.ResumableUpload
{
  public class ResumableUploader
  {
    public const string CreateMediaRelation = "http://schemas.google.com/g/2005#resumable-create-media";

    public event AsyncOperationProgressEventHandler AsyncOperationProgress;
    public event AsyncOperationCompletedEventHandler AsyncOperationCompleted;

    private int m_ChunkSize;
    private Dictionary<object, Operation> m_Operations = new Dictionary<object, Operation>();

    private class Operation
    {
      public bool Cancelled;
      public HttpWebRequest Request;
    }

    // chunkSize in MiB
    public ResumableUploader(int chunkSize)
    {
      m_ChunkSize = chunkSize * 1048576;
    }

    // POSTs the entry's metadata to its resumable-create-media link, then sends the media to the session Uri
    // that the server answers in Location.
    public void InsertAsync(Authenticator auth, AtomEntry entry, object userData)
    {
      Start(userData, delegate(Operation op)
      {
        AtomLink link = entry.Links.Find(delegate(AtomLink l) { return l.Rel == CreateMediaRelation; });
        HttpWebRequest request = Open(op, auth, new Uri(link.HRef), "POST", "application/atom+xml; charset=UTF-8");
        request.Headers["Slug"] = Path.GetFileName(entry.MediaSource.FileName);
        XNamespace atom = "http://www.w3.org/2005/Atom";
        byte[] body = Encoding.UTF8.GetBytes(new XElement(atom + "entry", entry.Content).ToString());
        Uri uri;
        using (HttpWebResponse response = Send(request, body, body.Length))
        {
          uri = new Uri(response.Headers["Location"]);
        }
        using (Stream stream = entry.MediaSource.GetDataStream())
        {
          Upload(op, auth, uri, "PUT", stream, entry.MediaSource.ContentType);
        }
      });
    }

    // Goes on from the stream's position over the session Uri and verb of an earlier operation.
    public void ResumeAsync(Authenticator auth, Uri uri, string httpVerb, Stream stream, string contentType, object userData)
    {
      Start(userData, delegate(Operation op)
      {
        Upload(op, auth, uri, httpVerb, stream, contentType);
      });
    }

    // Stops the operation of that key; an unknown or finished key is ignored.
    public void CancelAsync(object userData)
    {
      Operation op;
      lock (m_Operations)
      {
        if (!m_Operations.TryGetValue(userData, out op))
        {
          return;
        }
      }
      lock (op)
      {
        op.Cancelled = true;
        if (op.Request != null)
        {
          op.Request.Abort();
        }
      }
    }

    // Runs the operation on its own thread and ends it with one AsyncOperationCompleted.
    private void Start(object userData, Action<Operation> work)
    {
      Operation op = new Operation();
      lock (m_Operations)
      {
        m_Operations[userData] = op;
      }
      Thread thread = new Thread(delegate()
      {
        Exception error = null;
        try
        {
          work(op);
        }
        catch (Exception e)
        {
          error = e;
        }
        lock (m_Operations)
        {
          m_Operations.Remove(userData);
        }
        if (AsyncOperationCompleted != null)
        {
          AsyncOperationCompleted(this, new AsyncOperationCompletedEventArgs(op.Cancelled ? null : error, op.Cancelled, userData));
        }
      });
      thread.IsBackground = true;
      thread.Start();
    }

    // Sends the media chunk by chunk with Content-Range: the server answers 308 with the Range it holds until
    // the last chunk, then 201. Each confirmed chunk raises AsyncOperationProgress.
    private void Upload(Operation op, Authenticator auth, Uri uri, string httpVerb, Stream stream, string contentType)
    {
      byte[] buffer = new byte[m_ChunkSize];
      long length = stream.Length;
      bool complete = false;
      while (!complete)
      {
        long start = stream.Position;
        int count = stream.Read(buffer, 0, buffer.Length);
        HttpWebRequest request = Open(op, auth, uri, httpVerb, contentType);
        request.Headers["Content-Range"] = "bytes " + start + "-" + (start + count - 1) + "/" + length;
        long position = length;
        using (HttpWebResponse response = Send(request, buffer, count))
        {
          complete = (int)response.StatusCode != 308;
          if (!complete)
          {
            string range = response.Headers["Range"];
            position = (range == null) ? 0 : long.Parse(range.Substring(range.IndexOf('-') + 1)) + 1;
            stream.Seek(position, SeekOrigin.Begin);
          }
        }
        if (AsyncOperationProgress != null)
        {
          AsyncOperationProgress(this, new AsyncOperationProgressEventArgs(position, uri, httpVerb));
        }
      }
    }

    private HttpWebRequest Open(Operation op, Authenticator auth, Uri uri, string method, string contentType)
    {
      HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
      request.Method = method;
      request.ContentType = contentType;
      request.AllowAutoRedirect = false;
      auth.ApplyAuthenticationToRequest(request);
      lock (op)
      {
        if (op.Cancelled)
        {
          throw new WebException("The upload was cancelled", WebExceptionStatus.RequestCanceled);
        }
        op.Request = request;
      }
      return request;
    }

    // 308 is the resumable upload's answer to a chunk that is not the last; any other status but 2xx fails.
    private static HttpWebResponse Send(HttpWebRequest request, byte[] body, int count)
    {
      request.ContentLength = count;
      using (Stream requestStream = request.GetRequestStream())
      {
        requestStream.Write(body, 0, count);
      }
      try
      {
        return (HttpWebResponse)request.GetResponse();
      }
      catch (WebException e)
      {
        HttpWebResponse response = e.Response as HttpWebResponse;
        if (response == null || (int)response.StatusCode != 308)
        {
          throw;
        }
        return response;
      }
    }
  }
}
