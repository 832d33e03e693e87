/*
 * xUnit tests that drive ComExport through YouTuBeCom_Interface against the local server that
 * ServerFixture provides, which exposes its Port, upload Folder and request Log. The helpers wrap
 * the call orders the interface requires: Initialize first, then count, Start, each index and End
 * for files, and Start, each index and End for reading lists back. xUnit builds a new class
 * instance for each test, so each test gets its own ComExport. Only the fixture's folder and log
 * carry over between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace YouTuBeCom.Tests
{
  // Each test calls ComExport through YouTuBeCom_Interface as the host does.
  public class ComExportTests : IClassFixture<ServerFixture>
  {
    private ServerFixture m_Server;
    private YouTuBeCom_Interface m_Com = new ComExport();

    public ComExportTests(ServerFixture server)
    {
      m_Server = server;
    }

    private void Initialize(string countryCode)
    {
      // CountryCode must be a string, even an empty one: the first test expects a null CountryCode
      // to fail with 1003.
      YOUTUBE_API_INFO apiInfo = new YOUTUBE_API_INFO { DeveloperKey = "key", CountryCode = countryCode };
      Assert.Equal(0u, m_Com.YouTubeInitialize(ref apiInfo));
    }

    private YOUTUBE_ACCOUNT_INFO Account(string port)
    {
      return new YOUTUBE_ACCOUNT_INFO { LoginName = "tester", LoginPassword = "", ProxyEnable = 2, ProxyAddress = "127.0.0.1", ProxyPort = port };
    }

    private uint AppError()
    {
      string message = "";
      return m_Com.YouTubeGetErrorCode(ComDef.AppError, ref message);
    }

    private string MakeFile(string name, int size)
    {
      string path = Path.Combine(m_Server.Folder, name);
      byte[] data = new byte[size];
      // Seeding with the size makes the content repeatable, so two files of the same size hold the
      // same bytes.
      new Random(size).NextBytes(data);
      File.WriteAllBytes(path, data);
      return path;
    }

    private void SetFiles(params string[] files)
    {
      Assert.Equal(0u, m_Com.YouTubeSetFileUploadCount((uint)files.Length));
      Assert.Equal(0u, m_Com.YouTubeSetFileUploadStructStart());
      for (uint i = 0; i < files.Length; i++)
      {
        YOUTUBE_FILE_INFO fileInfo = new YOUTUBE_FILE_INFO { strFileName = files[i] };
        Assert.Equal(0u, m_Com.YouTubeSetFileUploadStruct(i, ref fileInfo));
      }
      Assert.Equal(0u, m_Com.YouTubeSetFileUploadStructEnd());
    }

    /// <summary>
    /// Reads all count results, because the tests expect End to fail when fewer have been read. A
    /// later Start begins a fresh pass.
    /// </summary>
    private uint[] ReadResults(int count)
    {
      YOUTUBE_FILE_INFO fileInfo = new YOUTUBE_FILE_INFO();
      uint[] results = new uint[count];
      Assert.Equal(0u, m_Com.YouTubeGetFileUploadStructStart());
      for (uint i = 0; i < count; i++)
      {
        Assert.Equal(0u, m_Com.YouTubeGetFileUploadStruct(i, ref fileInfo));
        results[i] = fileInfo.ResultCode;
      }
      Assert.Equal(0u, m_Com.YouTubeGetFileUploadStructEnd());
      return results;
    }

    private List<string> ReadInfo(uint count)
    {
      YOUTUBE_GET_INFO info = new YOUTUBE_GET_INFO();
      List<string> ids = new List<string>();
      Assert.Equal(0u, m_Com.YouTubeGetInfoStructStart());
      for (uint i = 0; i < count; i++)
      {
        Assert.Equal(0u, m_Com.YouTubeGetInfoStruct(i, ref info));
        ids.Add(info.Id + "=" + info.Name);
      }
      Assert.Equal(0u, m_Com.YouTubeGetInfoStructEnd());
      return ids;
    }

    private List<string> Categories(string countryCode)
    {
      Initialize(countryCode);
      YOUTUBE_ACCOUNT_INFO account = Account(m_Server.Port);
      uint count = 0;
      string fileName = "";
      Assert.Equal(0u, m_Com.YouTubeGetCategory(ref account, ref count, ref fileName));
      // The count returned by YouTubeGetCategory sets how many entries the info pass reads.
      return ReadInfo(count);
    }

    [Fact]
    public void SessionStartsWithInitializeAndEndsWithTerminate()
    {
      // Before Initialize, calls fail with 1004. After a Terminate they fail the same way,
      // including a second Terminate.
      Assert.Equal(1u, m_Com.YouTubeSetFileUploadCount(1));
      Assert.Equal(1004u, AppError());

      YOUTUBE_API_INFO apiInfo = new YOUTUBE_API_INFO { DeveloperKey = "key" };
      Assert.Equal(1u, m_Com.YouTubeInitialize(ref apiInfo));
      Assert.Equal(1003u, AppError());

      Initialize("");
      Assert.Equal(0u, m_Com.YouTubeSetFileUploadCount(1));
      Assert.Equal(0u, m_Com.YouTubeTerminate());
      Assert.Equal(1u, m_Com.YouTubeTerminate());
      Assert.Equal(1004u, AppError());
    }

    [Fact]
    public void ErrorCodeGivesTheLastCodeOfEachKindWithItsText()
    {
      string message = "";
      string untouched = "kept";
      Initialize("");
      Assert.Equal(1u, m_Com.YouTubeGetInfoStructStart());
      Assert.Equal(1029u, m_Com.YouTubeGetErrorCode(ComDef.AppError, ref message));
      Assert.Equal("Info Struct Count have No set", message);
      message = "";
      // The HttpError kind returns 0 when no request has been made, yet it still writes the last
      // application message into the string.
      Assert.Equal(0u, m_Com.YouTubeGetErrorCode(ComDef.HttpError, ref message));
      Assert.Equal("Info Struct Count have No set", message);
      Assert.Equal(0u, m_Com.YouTubeGetErrorCode(7, ref untouched));
      Assert.Equal("kept", untouched);

      Categories("");
      // After a successful category fetch, the HttpError kind reports the server's status, 200.
      Assert.Equal(200u, m_Com.YouTubeGetErrorCode(ComDef.HttpError, ref message));
    }

    [Fact]
    public void LanguageListIsReadBackThroughTheInfoPass()
    {
      YOUTUBE_ACCOUNT_INFO account = new YOUTUBE_ACCOUNT_INFO();
      YOUTUBE_GET_INFO info = new YOUTUBE_GET_INFO();
      uint count = 0;
      string fileName = "";
      Initialize("");
      // The language list needs no server: a default account is enough, and the tests expect 18
      // entries in a fixed order.
      Assert.Equal(0u, m_Com.YouTubeGetLanguage(ref account, ref count, ref fileName));
      Assert.Equal(18u, count);
      List<string> languages = ReadInfo(count);
      Assert.Equal("ru-RU=Russian", languages[0]);
      Assert.Equal("en-GB=English Great Britain", languages[17]);

      Assert.Equal(0u, m_Com.YouTubeGetInfoStructStart());
      Assert.Equal(0u, m_Com.YouTubeGetInfoStruct(0, ref info));
      // Reading only one of the 18 entries makes End fail with 1031.
      Assert.Equal(1u, m_Com.YouTubeGetInfoStructEnd());
      Assert.Equal(1031u, AppError());
    }

    [Fact]
    public void FileSetPassGivesSizesInKiBAndTheFileErrors()
    {
      YOUTUBE_FILE_INFO fileInfo = new YOUTUBE_FILE_INFO { strFileName = MakeFile("small.mp4", 5000) };
      Initialize("");
      // Start before any count fails with 1025.
      Assert.Equal(1u, m_Com.YouTubeSetFileUploadStructStart());
      Assert.Equal(1025u, AppError());

      Assert.Equal(0u, m_Com.YouTubeSetFileUploadCount(2));
      Assert.Equal(0u, m_Com.YouTubeSetFileUploadStructStart());
      Assert.Equal(0u, m_Com.YouTubeSetFileUploadStruct(0, ref fileInfo));
      Assert.Equal(4u, fileInfo.FileSize);
      // With a count of 2 and only index 0 set, End fails with 1027.
      Assert.Equal(1u, m_Com.YouTubeSetFileUploadStructEnd());
      Assert.Equal(1027u, AppError());

      fileInfo.strFileName = Path.Combine(m_Server.Folder, "missing.mp4");
      // A file that does not exist fails with 1000, and an empty name fails with 1010.
      Assert.Equal(1u, m_Com.YouTubeSetFileUploadStruct(1, ref fileInfo));
      Assert.Equal(1000u, AppError());
      fileInfo.strFileName = "";
      Assert.Equal(1u, m_Com.YouTubeSetFileUploadStruct(1, ref fileInfo));
      Assert.Equal(1010u, AppError());
    }

    [Fact]
    public void CategoryListDropsDeprecatedAndOtherRegionsCategories()
    {
      // With no country code, the test expects 14 categories: Nonprofit is kept, while Travel and
      // Shortmov are dropped.
      List<string> us = Categories("");
      Assert.Contains("Film=Film & Animation", us);
      Assert.Contains("Nonprofit=Nonprofits & Activism", us);
      Assert.DoesNotContain("Travel=Travel & Events", us);
      Assert.DoesNotContain("Shortmov=Short Movies", us);
      Assert.Equal(14, us.Count);

      // With ja-JP, Travel is listed and Nonprofit is not.
      List<string> japan = Categories("ja-JP");
      Assert.Contains("Travel=Travel & Events", japan);
      Assert.DoesNotContain("Nonprofit=Nonprofits & Activism", japan);
    }

    [Fact]
    public void ProxyAtAClosedPortGives1008()
    {
      // Nothing listens on port 1, so both the category fetch and the upload fail with 1008, and
      // every file gets ResultCode 1.
      YOUTUBE_ACCOUNT_INFO account = Account("1");
      YOUTUBE_UPLOAD_INFO upload = new YOUTUBE_UPLOAD_INFO { Title = "t", Caption = "", Tag = "", CategoryId = "Film" };
      uint count = 0;
      string fileName = "";
      int uploadSize = 0;
      int uploadingFileIndex = 0;
      Initialize("");
      Assert.Equal(1u, m_Com.YouTubeGetCategory(ref account, ref count, ref fileName));
      Assert.Equal(1008u, AppError());

      SetFiles(MakeFile("closed1.mp4", 1000), MakeFile("closed2.mp4", 2000));
      Assert.Equal(1u, m_Com.YouTubeUpload(ref account, ref upload, 2, ref uploadSize, ref uploadingFileIndex));
      Assert.Equal(1008u, AppError());
      Assert.Equal(new uint[] { 1, 1 }, ReadResults(2));
    }

    [Fact]
    public void UploadSendsEveryFileWithItsEntryAndResumesAfterFailedChunks()
    {
      // Both sizes are just above whole MiB counts, so each file ends in a partial MiB.
      string[] files = { MakeFile("clip1.mp4", 3 * 1048576 + 17), MakeFile("clip2.avi", 2 * 1048576 + 5) };
      YOUTUBE_ACCOUNT_INFO account = Account(m_Server.Port);
      YOUTUBE_UPLOAD_INFO upload = new YOUTUBE_UPLOAD_INFO { Title = "Holiday", Caption = "At sea", Tag = "sea sun", CategoryId = "Travel", OpenFlag = 1, SerialNo = 1 };
      int uploadSize = 0;
      int uploadingFileIndex = 0;
      Initialize("");
      SetFiles(files);
      Assert.Equal(0u, m_Com.YouTubeUpload(ref account, ref upload, 2, ref uploadSize, ref uploadingFileIndex));
      // After the upload, the progress values belong to the last file: index 1, and
      // (2*1048576+5)/1024 = 2048 KiB, rounded down.
      Assert.Equal(1, uploadingFileIndex);
      Assert.Equal(2048, uploadSize);

      YOUTUBE_FILE_INFO fileInfo = new YOUTUBE_FILE_INFO();
      Assert.Equal(0u, m_Com.YouTubeGetFileUploadStructStart());
      Assert.Equal(0u, m_Com.YouTubeGetFileUploadStruct(0, ref fileInfo));
      // Reading one of the two results makes End fail with 1028, yet the full pass that follows
      // still succeeds.
      Assert.Equal(1u, m_Com.YouTubeGetFileUploadStructEnd());
      Assert.Equal(1028u, AppError());
      Assert.Equal(new uint[] { 0, 0 }, ReadResults(2));

      XNamespace media = "http://search.yahoo.com/mrss/";
      XNamespace yt = "http://gdata.youtube.com/schemas/2007";
      for (int i = 0; i < 2; i++)
      {
        string stored = Directory.GetFiles(Path.Combine(m_Server.Folder, "uploads"), "*-" + Path.GetFileName(files[i]))[0];
        Assert.Equal(File.ReadAllBytes(files[i]), File.ReadAllBytes(stored));
        XElement group = XElement.Load(stored + ".xml").Element(media + "group");
        // SerialNo = 1 gives the titles "Holiday#1" and "Holiday#2", the space-separated tags
        // arrive comma-separated, and OpenFlag = 1 adds yt:private.
        Assert.Equal("Holiday#" + (i + 1), group.Element(media + "title").Value);
        Assert.Equal("At sea", group.Element(media + "description").Value);
        Assert.Equal("sea,sun", group.Element(media + "keywords").Value);
        Assert.Equal("Travel", group.Element(media + "category").Value);
        Assert.NotNull(group.Element(yt + "private"));
      }
      // Server threads add to the Log while requests arrive, so it is locked while being read. A
      // 503 line shows that a chunk failed and the upload still completed.
      lock (m_Server.Log)
      {
        Assert.Contains(m_Server.Log, line => line.EndsWith("503 Service Unavailable"));
      }
    }

    [Fact]
    public void CancelStopsTheRunningFileAndSkipsTheRest()
    {
      // At 8 MiB each, the upload is still running when the cancel arrives.
      string[] files = { MakeFile("cancel1.mp4", 8 * 1048576), MakeFile("cancel2.mp4", 8 * 1048576), MakeFile("cancel3.mp4", 8 * 1048576) };
      YOUTUBE_ACCOUNT_INFO account = Account(m_Server.Port);
      YOUTUBE_UPLOAD_INFO upload = new YOUTUBE_UPLOAD_INFO { Title = "c", Caption = "", Tag = "", CategoryId = "Film" };
      int uploadSize = 0;
      int uploadingFileIndex = 0;
      uint retCode = 1;
      Initialize("");
      SetFiles(files);
      Thread uploader = new Thread(delegate()
      {
        retCode = m_Com.YouTubeUpload(ref account, ref upload, 3, ref uploadSize, ref uploadingFileIndex);
      });
      uploader.Start();
      // Spins until the first progress write or the end of the thread. Volatile.Read makes the
      // loop see the writes made by the upload thread.
      while (Volatile.Read(ref uploadSize) == 0 && uploader.IsAlive)
      {
      }
      Assert.Equal(0u, m_Com.YouTubeUploadCancel());
      int cancelled = uploadingFileIndex;
      uploader.Join();

      // A cancel does not make YouTubeUpload fail: it returns 0.
      Assert.Equal(0u, retCode);
      uint[] results = ReadResults(3);
      for (int i = 0; i < 3; i++)
      {
        // Files before the index seen at cancel time keep ResultCode 0; the running file and every
        // later one get 2.
        Assert.Equal((i < cancelled) ? 0u : 2u, results[i]);
      }
    }
  }
}
