// Stand-in for YouTube's GData servers, which are gone. It listens on 127.0.0.1:PORT as the HTTP proxy that
// YOUTUBE_ACCOUNT_INFO names, serves the category list from CATEGORIESFILE, takes the resumable upload and
// stores each finished video in UPLOADFOLDER with the posted Atom entry beside it. With N, every N-th chunk
// PUT is answered 503 and nothing of it is stored. Anything else: 404. One line is printed per request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace YouTubeServer
{
  public class Program
  {
    private const string SessionPath = "/resumable/sessions/";
    private static string m_UploadFolder;
    private static string m_CategoriesFile;
    private static int m_FailEvery = 0;
    private static int m_ChunkCount = 0;
    private static int m_SessionCount = 0;
    private static Dictionary<string, Session> m_Sessions = new Dictionary<string, Session>();

    private class Session
    {
      public string Name;
      public byte[] Entry;
      public MemoryStream Data = new MemoryStream();
    }

    public static int Main(string[] args)
    {
      if (args.Length < 2)
      {
        Console.WriteLine("usage: YouTubeServer.exe PORT UPLOADFOLDER [CATEGORIESFILE [N]]");
        return 2;
      }
      m_UploadFolder = Directory.CreateDirectory(args[1]).FullName;
      m_CategoriesFile = (args.Length > 2) ? args[2] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "categories.cat");
      if (args.Length > 3)
      {
        m_FailEvery = int.Parse(args[3]);
      }

      // Port 0 takes a free port; the first line tells which.
      TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
      listener.Start();
      Console.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
      while (true)
      {
        TcpClient client = listener.AcceptTcpClient();
        Thread thread = new Thread(delegate() { Serve(client); });
        thread.IsBackground = true;
        thread.Start();
      }
    }

    // One request per connection: it is read whole, answered, and the connection closed.
    private static void Serve(TcpClient client)
    {
      string requestLine = "";
      try
      {
        using (client)
        {
          NetworkStream stream = client.GetStream();
          requestLine = ReadLine(stream);
          string[] parts = requestLine.Split(' ');
          Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
          for (string line = ReadLine(stream); line != ""; line = ReadLine(stream))
          {
            int colon = line.IndexOf(':');
            headers[line.Substring(0, colon)] = line.Substring(colon + 1).Trim();
          }
          string length;
          // This stub reads a body only by Content-Length. A body sent with chunked
          // Transfer-Encoding, which HTTP/1.1 servers accept, is taken here as empty, and its
          // bytes are left unread.
          byte[] body = new byte[headers.TryGetValue("Content-Length", out length) ? int.Parse(length) : 0];
          for (int read = 0; read < body.Length; )
          {
            int count = stream.Read(body, read, body.Length - read);
            if (count == 0)
            {
              throw new EndOfStreamException("connection closed in the body");
            }
            read += count;
          }

          string host;
          headers.TryGetValue("Host", out host);
          Uri uri = new Uri(new Uri("http://" + host + "/"), parts[1]);
          string extraHeaders = "";
          byte[] answer = new byte[0];
          string status = Handle(parts[0], uri, headers, body, ref extraHeaders, ref answer);

          // Every answer here closes the connection after one request, whereas an HTTP/1.1 server
          // keeps connections open by default.
          byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\n" + extraHeaders + "Content-Length: " + answer.Length + "\r\nConnection: close\r\n\r\n");
          stream.Write(head, 0, head.Length);
          stream.Write(answer, 0, answer.Length);
          Console.WriteLine(requestLine + " -> " + status);
        }
      }
      catch (Exception e)
      {
        Console.WriteLine(requestLine + " -> dropped: " + e.Message);
      }
    }

    private static string Handle(string method, Uri uri, Dictionary<string, string> headers, byte[] body, ref string extraHeaders, ref byte[] answer)
    {
      string path = uri.AbsolutePath;
      if (method == "GET" && path == "/schemas/2007/categories.cat")
      {
        answer = File.ReadAllBytes(m_CategoriesFile);
        extraHeaders = "Content-Type: application/atomcat+xml; charset=UTF-8\r\n";
        return "200 OK";
      }

      lock (m_Sessions)
      {
        Session session;
        if (method == "POST" && path.StartsWith("/resumable/feeds/api/users/") && path.EndsWith("/uploads"))
        {
          string id = (++m_SessionCount).ToString();
          string slug;
          headers.TryGetValue("Slug", out slug);
          m_Sessions[id] = new Session { Name = id + "-" + Path.GetFileName(slug ?? "video"), Entry = body };
          extraHeaders = "Location: http://" + uri.Authority + SessionPath + id + "\r\n";
          return "200 OK";
        }
        if (method == "PUT" && path.StartsWith(SessionPath) && m_Sessions.TryGetValue(path.Substring(SessionPath.Length), out session))
        {
          m_ChunkCount++;
          if (m_FailEvery > 0 && m_ChunkCount % m_FailEvery == 0)
          {
            return "503 Service Unavailable";
          }

          // Content-Range: bytes FIRST-LAST/TOTAL; a chunk must start where the stored bytes end.
          string[] range = headers["Content-Range"].Substring(6).Split('-', '/');
          long first = long.Parse(range[0]);
          long total = long.Parse(range[2]);
          if (first != session.Data.Length || long.Parse(range[1]) - first + 1 != body.Length)
          {
            return "400 Bad Request";
          }
          session.Data.Write(body, 0, body.Length);
          if (session.Data.Length < total)
          {
            extraHeaders = "Range: bytes=0-" + (session.Data.Length - 1) + "\r\n";
            return "308 Resume Incomplete";
          }
          string file = Path.Combine(m_UploadFolder, session.Name);
          File.WriteAllBytes(file, session.Data.ToArray());
          File.WriteAllBytes(file + ".xml", session.Entry);
          m_Sessions.Remove(path.Substring(SessionPath.Length));
          return "201 Created";
        }
      }
      return "404 Not Found";
    }

    private static string ReadLine(Stream stream)
    {
      StringBuilder line = new StringBuilder();
      for (int c = stream.ReadByte(); c != '\n'; c = stream.ReadByte())
      {
        if (c == -1)
        {
          throw new EndOfStreamException("connection closed in the head");
        }
        line.Append((char)c);
      }
      return line.ToString().TrimEnd('\r');
    }
  }
}
