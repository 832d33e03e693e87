// Plays the calling program's part: a desktop host creates ComExport through COM and calls it like this.
// Arguments: Field=value (a field of YOUTUBE_API_INFO, YOUTUBE_ACCOUNT_INFO or YOUTUBE_UPLOAD_INFO), and the
// files to upload.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using YouTuBeCom;

namespace Example
{
  public class Program
  {
    /// <summary>
    /// One instance serves every call, because the Start, item and End passes below depend on
    /// earlier calls made on the same object.
    /// </summary>
    private static YouTuBeCom_Interface m_Com = new ComExport();
    /// <summary>
    /// Becomes the exit code. Any nonzero return seen by Check, or any nonzero file ResultCode,
    /// clears it.
    /// </summary>
    private static bool m_AllWell = true;
    /// <summary>
    /// Set by the main thread once YouTubeUpload returns; the progress thread polls it to know when
    /// to stop.
    /// </summary>
    private static bool m_UploadDone = false;
    /// <summary>
    /// Passed by ref into YouTubeUpload, which writes the progress into it while the progress
    /// thread reads it.
    /// </summary>
    private static int m_UploadSize = 0;
    private static int m_UploadingFileIndex = 0;

    public static int Main(string[] args)
    {
      // The structs are boxed in an object array so that FieldInfo.SetValue changes the boxed
      // copies. Setting a field through a struct variable would change only a temporary copy. The
      // boxes are unboxed after parsing.
      object[] infos = { new YOUTUBE_API_INFO(), new YOUTUBE_ACCOUNT_INFO(), new YOUTUBE_UPLOAD_INFO() };
      List<string> files = new List<string>();
      foreach (object info in infos)
      {
        foreach (FieldInfo field in info.GetType().GetFields())
        {
          if (field.FieldType == typeof(string))
          {
            // String fields start as empty strings rather than null, so any field the arguments
            // leave out still reaches ComExport as a string.
            field.SetValue(info, "");
          }
        }
      }
      foreach (string arg in args)
      {
        // A limit of 2 keeps any later '=' in the value: "Title=a=b" sets Title to "a=b".
        string[] pair = arg.Split(new char[] { '=' }, 2);
        FieldInfo field = null;
        foreach (object info in infos)
        {
          // The first struct that has a public field with that name takes the value, and the
          // non-null field skips the later structs. An argument without '=', or one that names no
          // field, becomes a file to upload.
          if (field == null && pair.Length == 2 && (field = info.GetType().GetField(pair[0])) != null)
          {
            // Every non-string field in these structs is a uint, so "OpenFlag=1" is parsed as a
            // number; a value that is not a number throws here.
            field.SetValue(info, (field.FieldType == typeof(string)) ? (object)pair[1] : uint.Parse(pair[1]));
          }
        }
        if (field == null)
        {
          files.Add(arg);
        }
      }
      YOUTUBE_API_INFO apiInfo = (YOUTUBE_API_INFO)infos[0];
      YOUTUBE_ACCOUNT_INFO accInfo = (YOUTUBE_ACCOUNT_INFO)infos[1];
      YOUTUBE_UPLOAD_INFO uploadInfo = (YOUTUBE_UPLOAD_INFO)infos[2];

      // Both list calls share count, and each call rewrites it before PrintInfo reads it.
      uint count = 0;
      string fileName = "";
      Check("YouTubeInitialize", m_Com.YouTubeInitialize(ref apiInfo));
      if (Check("YouTubeGetLanguage", m_Com.YouTubeGetLanguage(ref accInfo, ref count, ref fileName)))
      {
        PrintInfo("Languages", count);
      }
      if (Check("YouTubeGetCategory", m_Com.YouTubeGetCategory(ref accInfo, ref count, ref fileName)))
      {
        PrintInfo("Categories", count);
      }

      if (files.Count > 0)
      {
        YOUTUBE_FILE_INFO fileInfo = new YOUTUBE_FILE_INFO();
        // The count must come before Start; the tests expect Start without a count to fail.
        Check("YouTubeSetFileUploadCount", m_Com.YouTubeSetFileUploadCount((uint)files.Count));
        Check("YouTubeSetFileUploadStructStart", m_Com.YouTubeSetFileUploadStructStart());
        for (int i = 0; i < files.Count; i++)
        {
          fileInfo.strFileName = files[i];
          // The call writes the size back into fileInfo. Reusing one struct is fine because
          // strFileName is replaced for each index.
          if (Check("YouTubeSetFileUploadStruct", m_Com.YouTubeSetFileUploadStruct((uint)i, ref fileInfo)))
          {
            Console.WriteLine(files[i] + ": " + fileInfo.FileSize + " KiB");
          }
        }
        Check("YouTubeSetFileUploadStructEnd", m_Com.YouTubeSetFileUploadStructEnd());
        Check("YouTubeLogin", m_Com.YouTubeLogin(ref accInfo));

        // Setting e.Cancel keeps the process alive after Ctrl+C and asks ComExport to stop.
        // YouTubeUpload then returns, and the results are still read below.
        Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
        {
          e.Cancel = true;
          Check("YouTubeUploadCancel", m_Com.YouTubeUploadCancel());
        };
        Thread progress = new Thread(delegate()
        {
          while (!m_UploadDone)
          {
            Console.WriteLine("uploading file " + m_UploadingFileIndex + ": " + m_UploadSize + " KiB");
            Thread.Sleep(1000);
          }
        });
        progress.Start();
        // Blocks until every file has been sent or the upload has been cancelled.
        Check("YouTubeUpload", m_Com.YouTubeUpload(ref accInfo, ref uploadInfo, (uint)files.Count, ref m_UploadSize, ref m_UploadingFileIndex));
        // Must be set before Join, or the progress loop never ends and Join never returns.
        m_UploadDone = true;
        progress.Join();

        Check("YouTubeGetFileUploadStructStart", m_Com.YouTubeGetFileUploadStructStart());
        for (int i = 0; i < files.Count; i++)
        {
          if (Check("YouTubeGetFileUploadStruct", m_Com.YouTubeGetFileUploadStruct((uint)i, ref fileInfo)))
          {
            Console.WriteLine(fileInfo.strFileName + ": ResultCode " + fileInfo.ResultCode);
            // ResultCode 0 counts as success for the file; any other value makes the exit code 1.
            m_AllWell &= fileInfo.ResultCode == 0;
          }
        }
        Check("YouTubeGetFileUploadStructEnd", m_Com.YouTubeGetFileUploadStructEnd());
        Check("YouTubeLogout", m_Com.YouTubeLogout());
      }
      // Runs even when no file was given, so every session started by YouTubeInitialize is ended.
      Check("YouTubeTerminate", m_Com.YouTubeTerminate());
      return m_AllWell ? 0 : 1;
    }

    // Reads the shared info buffer back through the info struct pass.
    private static void PrintInfo(string title, uint count)
    {
      Console.WriteLine(title + ":");
      YOUTUBE_GET_INFO info = new YOUTUBE_GET_INFO();
      Check("YouTubeGetInfoStructStart", m_Com.YouTubeGetInfoStructStart());
      // Every one of the count entries has to be read: the tests expect YouTubeGetInfoStructEnd to
      // fail after a partial pass.
      for (uint i = 0; i < count; i++)
      {
        if (Check("YouTubeGetInfoStruct", m_Com.YouTubeGetInfoStruct(i, ref info)))
        {
          Console.WriteLine("  " + info.Id + "  " + info.Name);
        }
      }
      Check("YouTubeGetInfoStructEnd", m_Com.YouTubeGetInfoStructEnd());
    }

    /// <summary>
    /// On a failure, it fetches the last code and text of both error kinds for the printed line. It
    /// returns true only for 0, so callers can skip using results that were never filled.
    /// </summary>
    private static bool Check(string call, uint retCode)
    {
      if (retCode != 0)
      {
        string appMessage = "";
        string httpMessage = "";
        uint appError = m_Com.YouTubeGetErrorCode(ComDef.AppError, ref appMessage);
        uint httpError = m_Com.YouTubeGetErrorCode(ComDef.HttpError, ref httpMessage);
        Console.WriteLine(call + " answered " + retCode + ": AppError " + appError + " (" + appMessage + "), HttpError " + httpError + " (" + httpMessage + ")");
        m_AllWell = false;
      }
      return retCode == 0;
    }
  }
}
