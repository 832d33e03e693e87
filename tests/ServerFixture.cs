/*
 * Runs the server under mono with port 0, an uploads folder inside a unique temp directory and the
 * categories file, reads the chosen port from its first output line, and gathers later output into
 * Log until Dispose kills the process and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace YouTuBeCom.Tests
{
  // One stand-in YouTube server on a free loopback port for all tests; it fails every 4th chunk PUT with 503.
  public class ServerFixture : IDisposable
  {
    public string Folder = Path.Combine(Path.GetTempPath(), "youtubecom-" + Guid.NewGuid());
    public string Port;
    public List<string> Log = new List<string>();
    private Process m_Server;

    public ServerFixture()
    {
      string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "YouTubeServer.exe");
      string categories = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "categories.cat");
      ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" 0 \"" + Path.Combine(Folder, "uploads") + "\" \"" + categories + "\" 4");
      start.UseShellExecute = false;
      start.RedirectStandardOutput = true;
      m_Server = Process.Start(start);
      // The text after the first colon becomes Port, so "port:5123" gives "5123".
      Port = m_Server.StandardOutput.ReadLine().Split(':')[1];
      Thread reader = new Thread(delegate()
      {
        for (string line = m_Server.StandardOutput.ReadLine(); line != null; line = m_Server.StandardOutput.ReadLine())
        {
          // Tests reading Log need this same lock.
          lock (Log)
          {
            Log.Add(line);
          }
        }
      });
      // A background thread cannot keep the test process alive.
      reader.IsBackground = true;
      reader.Start();
    }

    public void Dispose()
    {
      m_Server.Kill();
      Directory.Delete(Folder, true);
    }
  }
}
