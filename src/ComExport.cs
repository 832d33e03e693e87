/*
 * Wraps the GData YouTube client in a COM class whose methods return 0 on success and 1 on
 * failure, storing a numeric code and message that YouTubeGetErrorCode reads back.
 * YouTubeInitialize must run first, since almost every other method refuses to work while the
 * developer key is empty. Callers fill an internal file table by setting a count and then each
 * slot between Start and End calls. They then run YouTubeUpload and read each file's result code
 * back the same way. Category and language lists go into a second table that is read through the
 * info Start, Get and End calls. During an upload the uploader works asynchronously while
 * YouTubeUpload blocks on an event, and the progress and completion callbacks pass state to it
 * through fields guarded by a lock.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Net.Cache;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;
using System.Collections;
using System.Xml;

using Google.GData.Client;
using Google.GData.Client.ResumableUpload;
using Google.GData.Extensions.MediaRss;
using Google.YouTube;

namespace YouTuBeCom
{
  [ClassInterface(ClassInterfaceType.None)]
  [ComSourceInterfacesAttribute(typeof(YouTuBeCom_Events))]
  [GuidAttribute("25D54CF0-FB75-493c-A933-670EB87AB819")]
  public class ComExport : YouTuBeCom_Interface
  {
    /// <summary>
    /// Created anew by each YouTubeUpload call; YouTubeUploadCancel reaches the running operation
    /// through it.
    /// </summary>
    private ResumableUploader m_ResumableUploader;
    /// <summary>
    /// Set by YouTubeUploadCancel and cleared at the start of each YouTubeUpload; the upload loop
    /// reads it under m_CancelLockObject before it starts a file or a retry.
    /// </summary>
    private bool m_CancelFlag;

    /// <summary>
    /// Empty means not initialized. YouTubeInitialize sets it, YouTubeTerminate clears it, and it
    /// is attached to every authenticator built for an upload.
    /// </summary>
    private string m_DeveloperKey = "";
    /// <summary>
    /// Culture name such as "en-US", sent as the hl query value for categories and mapped to a
    /// region code to filter them.
    /// </summary>
    private string m_StrCountryCode = "";
    private object m_CancelLockObject = new object();
    /// <summary>
    /// Token passed to the uploader with each insert or resume: the current file index as text, so
    /// CancelAsync can name the running operation.
    /// </summary>
    private string m_CancelKey = "";

    /// <summary>
    /// Signalled by OnProgress and OnDone to wake the waiting upload loop. Because it resets
    /// automatically, several signals before one wait wake the loop only once, so the loop checks
    /// both the progress and the done flags on every wake.
    /// </summary>
    private AutoResetEvent m_NotifyEvent = new AutoResetEvent(false);
    private object m_NotifyLockObject = new object();
    /// <summary>
    /// These fields, guarded by m_NotifyLockObject, carry the latest callback data from the
    /// uploader's threads to the upload loop, which clears them before each file and consumes them
    /// after each wake.
    /// </summary>
    private bool m_NotifyProgressFlag = false;
    private bool m_NotifyDoneFlag = false;
    /// <summary>
    /// Byte offset from the last progress event; it sets the reported size and is the resume offset
    /// for a retry.
    /// </summary>
    private long m_NotifyPosition;
    /// <summary>
    /// Upload session address and HTTP verb from the last progress event, which ResumeAsync needs
    /// to continue a broken upload.
    /// </summary>
    private Uri m_NotifyUri;
    private string m_NotifyHttpVerb;
    private bool m_NotifyCancelFlag = false;
    private bool m_NotifyErrorFlag = false;

    // ERROR
    private string m_strError = "";
    /// <summary>
    /// Error text from the last failed operation reported to OnDone, kept for the exception thrown
    /// when retries run out.
    /// </summary>
    private string m_ExceptionMessage = "";
    private uint m_AppErrorCode = 0;
    /// <summary>
    /// HTTP status of the category request; only YouTubeGetCategory sets it.
    /// </summary>
    private uint m_HttpStateCode = 0;

    // Upload 檔案數量、檔案的結構
    private uint m_UploadFileCount = 0;
    /// <summary>
    /// Counts successful YouTubeSetFileUploadStruct calls since the last set Start; the set End
    /// call and YouTubeUpload require it to equal m_UploadFileCount.
    /// </summary>
    private uint m_UploadFileSet = 0;
    /// <summary>
    /// Counts YouTubeGetFileUploadStruct calls since the last get Start; the get End call requires
    /// it to equal m_UploadFileCount.
    /// </summary>
    private uint m_UploadFileGet = 0;
    /// <summary>
    /// One slot per file: path, size in KiB and ResultCode, which after an upload is 0 for done, 1
    /// for failed and 2 for cancelled.
    /// </summary>
    private YOUTUBE_FILE_INFO[] m_FileInfoStruct = null;

    // Info 的數量、資訊的結構
    private uint m_InfoCount = 0;
    /// <summary>
    /// Counts reads since the last info Start and is checked against m_InfoCount by the info End
    /// call.
    /// </summary>
    private uint m_InfoGet = 0;
    /// <summary>
    /// Filled by YouTubeGetCategory or YouTubeGetLanguage, each call replacing the previous list.
    /// </summary>
    private YOUTUBE_GET_INFO[] m_GetInfoStruct = null;

    // 接收 Upload 檔案數量
    public uint YouTubeSetFileUploadCount(uint fileCount)
    {
      uint retCode = 1;

      // Like most public methods here, this fails with 1004 until YouTubeInitialize has stored a
      // developer key.
      if (m_DeveloperKey == "")
      {
        m_AppErrorCode = 1004;
        m_strError = "YouTubeService No Init ";
        return retCode;
      }

      try
      {
        // Replaces any earlier table, so slots set before this call are lost. A count of 0 creates
        // an empty table that later calls reject with 1025.
        m_UploadFileCount = fileCount;
        m_FileInfoStruct = new YOUTUBE_FILE_INFO[fileCount];

        retCode = 0;
      }
      catch (Exception e)
      {
        m_AppErrorCode = 1000;
        m_strError = e.Message.ToString();
      }

      return retCode;
    }

    // 接收檔案路徑結構
    public uint YouTubeSetFileUploadStructStart()
    {
      uint retCode = 1;

      // The counter resets before the init check, so even a failed Start discards the count of
      // slots already set.
      m_UploadFileSet = 0;

      if (m_DeveloperKey == "")
      {
        m_AppErrorCode = 1004;
        m_strError = "YouTubeService No Init ";
        return retCode;
      }

      try
      {
        // A zero count means no table has been sized yet, so this test comes before the Length
        // check.
        if (m_UploadFileCount == 0)
        {
          m_AppErrorCode = 1025;
          m_strError = "Upload File Struct Count have no set";
          return retCode;
        }

        if (m_FileInfoStruct.Length == 0)
        {
          m_AppErrorCode = 1026;
          m_strError = "Upload File Struct have no creat";
          return retCode;
        }

        retCode = 0;
      }
      catch (Exception e)
      {
        m_AppErrorCode = 1000;
        m_strError = e.Message.ToString();
      }
      return retCode;
    }

    public uint YouTubeSetFileUploadStructEnd()
    {
      uint retCode = 1;

      if (m_DeveloperKey == "")
      {
        m_AppErrorCode = 1004;
        m_strError = "YouTubeService No Init ";
        return retCode;
      }

      try
      {
        if (m_UploadFileCount == 0)
        {
          m_AppErrorCode = 1025;
          m_strError = "Upload File Struct Count have no set";
          return retCode;
        }

        if (m_FileInfoStruct.Length == 0)
        {
          m_AppErrorCode = 1026;
          m_strError = "Upload File Struct have no creat";
          return retCode;
        }
        // End fails with 1027 unless one successful set call was made per slot; with a count of 3,
        // three successful calls are needed since the last Start.
        if (m_UploadFileSet != m_UploadFileCount)
        {
          m_AppErrorCode = 1027;
          m_strError = "Upload File Struct Have No All Set";
          return retCode;
        }

        retCode = 0;
      }
      catch (Exception e)
      {
        m_AppErrorCode = 1000;
        m_strError = e.Message.ToString();
      }
      return retCode;
    }

    public uint YouTubeSetFileUploadStruct(uint Index, ref YOUTUBE_FILE_INFO pFileInfo)
    {
      uint retCode = 1;

      if (m_DeveloperKey == "")
      {
        m_AppErrorCode = 1004;
        m_strError = "YouTubeService No Init ";
        return retCode;
      }

      try
      {
        if (m_UploadFileCount == 0)
        {
          m_AppErrorCode = 1025;
          m_strError = "Upload File Struct Count have no set";
          return retCode;
        }

        if (m_FileInfoStruct.Length == 0)
        {
          m_AppErrorCode = 1026;
          m_strError = "Upload File Struct have no creat";
          return retCode;
        }

        // The name and a ResultCode of 1 are stored before the size lookup, so a slot whose file
        // cannot be read keeps its name but is not counted. An Index past the table ends in the
        // general handler with code 1000.
        m_FileInfoStruct[Index].strFileName = pFileInfo.strFileName;
        m_FileInfoStruct[Index].ResultCode = 1;

        // 取得檔案大小
        FileInfo file = new FileInfo(m_FileInfoStruct[Index].strFileName);

        // The size is kept in KiB and truncated, so a file under 1024 bytes reports 0.
        m_FileInfoStruct[Index].FileSize = Convert.ToUInt32(file.Length / 1024);
        // The size is also written back into the caller's struct, so the caller learns it without
        // a separate read.
        pFileInfo.FileSize = m_FileInfoStruct[Index].FileSize;

        // Counts calls rather than distinct indexes, so End checks how many slots were set, not
        // which ones.
        m_UploadFileSet++;

        retCode = 0;
      }
      catch (ArgumentNullException e)
      {
        // Each exception type from the path and size lookup maps to its own application code, with
        // 1000 for anything else.
        m_AppErrorCode = 1001;
        m_strError = e.Message.ToString();
      }
      catch (ArgumentException e)
      {
        m_AppErrorCode = 1010;
        m_strError = e.Message.ToString();
      }
      catch (UnauthorizedAccessException e)
      {
        m_AppErrorCode = 1032;
        m_strError = e.Message.ToString();
      }
      catch (PathTooLongException e)
      {
        m_AppErrorCode = 1033;
        m_strError = e.Message.ToString();
      }
      catch (NotSupportedException e)
      {
        m_AppErrorCode = 1005;
        m_strError = e.Message.ToString();
      }
      catch (Exception e)
      {
        m_AppErrorCode = 1000;
        m_strError = e.Message.ToString();
      }
      return retCode;
    }

    // 回傳檔案路徑結構(有回傳上傳結果)
    public uint YouTubeGetFileUploadStructStart()
    {
      uint retCode = 1;

      // Resetting the read counter lets the caller read the results again from the start.
      m_UploadFileGet = 0;

      if (m_DeveloperKey == "")
      {
        m_AppErrorCode = 1004;
        m_strError = "YouTubeService No Init ";
        return retCode;
      }

      try
      {
        if (m_UploadFileCount == 0)
        {
          m_AppErrorCode = 1025;
          m_strError = "Upload File Struct Count have no set";
          return retCode;
        }

        if (m_FileInfoStruct.Length == 0)
        {
          m_AppErrorCode = 1026;
          m_strError = "Upload File Struct have no creat";
          return retCode;
        }

        retCode = 0;
      }
      catch (Exception e)
      {
        m_AppErrorCode = 1000;
        m_strError = e.Message.ToString();
      }
      return retCode;
    }

    public uint YouTubeGetFileUploadStructEnd()
    {
      uint retCode = 1;

      if (m_DeveloperKey == "")
      {
        m_AppErrorCode = 1004;
        m_strError = "YouTubeService No Init ";
        return retCode;
      }

      try
      {
        if (m_UploadFileCount == 0)
        {
          m_AppErrorCode = 1025;
          m_strError = "Upload File Struct Count have no set";
          return retCode;
        }

        if (m_FileInfoStruct.Length == 0)
        {
          m_AppErrorCode = 1026;
          m_strError = "Upload File Struct have no creat";
          return retCode;
        }
        if (m_UploadFileGet != m_UploadFileCount)
        {
          m_AppErrorCode = 1028;
          m_strError = "Upload File Struct Have No All Get";
          return retCode;
        }

        retCode = 0;
      }
      catch (Exception e)
      {
        m_AppErrorCode = 1000;
        m_strError = e.Message.ToString();
      }
      return retCode;
    }

    public uint YouTubeGetFileUploadStruct(uint Index, ref YOUTUBE_FILE_INFO pFileInfo)
    {
      uint retCode = 1;

      if (m_DeveloperKey == "")
      {
        m_AppErrorCode = 1004;
        m_strError = "YouTubeService No Init ";
        return retCode;
      }

      try
      {
        if (m_UploadFileCount == 0)
        {
          m_AppErrorCode = 1025;
          m_strError = "Upload File Struct Count have no set";
          return retCode;
        }

        if (m_FileInfoStruct.Length == 0)
        {
          m_AppErrorCode = 1026;
          m_strError = "Upload File Struct have no creat";
          return retCode;
        }

        // Only the name and ResultCode are copied back; the size was already returned when the
        // slot was set.
        pFileInfo.strFileName = m_FileInfoStruct[Index].strFileName;
        pFileInfo.ResultCode = m_FileInfoStruct[Index].ResultCode;
        m_UploadFileGet++;
        retCode = 0;
      }
      catch (Exception e)
      {
        m_AppErrorCode = 1000;
        m_strError = e.Message.ToString();
      }
      return retCode;
    }

    // 回傳資訊結構
    public uint YouTubeGetInfoStructStart()
    {
      uint retCode = 1;

      m_InfoGet = 0;

      if (m_DeveloperKey == "")
      {
        m_AppErrorCode = 1004;
        m_strError = "YouTubeService No Init ";
        return retCode;
      }

      try
      {
        // 檢查要求種類的結構數量
        if (m_InfoCount == 0)
        {
          m_AppErrorCode = 1029;
          m_strError = "Info Struct Count have No set";
          return retCode;
        }

        if (m_GetInfoStruct.Length == 0)
        {
          m_AppErrorCode = 1030;
          m_strError = "Info Struct No Create";
          return retCode;
        }

        retCode = 0;
      }
      catch (Exception e)
      {
        m_AppErrorCode = 1000;
        m_strError = e.Message.ToString();
      }
      return retCode;
    }

    public uint YouTubeGetInfoStructEnd()
    {
      uint retCode = 1;

      if (m_DeveloperKey == "")
      {
        m_AppErrorCode = 1004;
        m_strError = "YouTubeService No Init ";
        return retCode;
      }

      try
      {
        // 檢查要求種類的結構數量
        if (m_InfoCount == 0)
        {
          m_AppErrorCode = 1029;
          m_strError = "Info Struct Count have No set";
          return retCode;
        }

        if (m_GetInfoStruct.Length == 0)
        {
          m_AppErrorCode = 1030;
          m_strError = "Info Struct No Create";
          return retCode;
        }

        // 檢查要求種類是否已完全輸出
        if (m_InfoGet != m_InfoCount)
        {
          m_AppErrorCode = 1031;
          m_strError = "Info Struct Have No All Get";
          return retCode;
        }
        // A successful End also resets the counter, so a second pass can begin without calling
        // Start.
        m_InfoGet = 0;
        retCode = 0;
      }
      catch (Exception e)
      {
        m_AppErrorCode = 1000;
        m_strError = e.Message.ToString();
      }
      return retCode;
    }

    public uint YouTubeGetInfoStruct(uint Index, ref YOUTUBE_GET_INFO pInfo)
    {
      uint retCode = 1;

      if (m_DeveloperKey == "")
      {
        m_AppErrorCode = 1004;
        m_strError = "YouTubeService No Init ";
        return retCode;
      }

      try
      {
        // 檢查要求種類的結構數量
        if (m_InfoCount == 0)
        {
          m_AppErrorCode = 1029;
          m_strError = "Info Struct Count have No set";
          return retCode;
        }

        if (m_GetInfoStruct.Length == 0)
        {
          m_AppErrorCode = 1030;
          m_strError = "Info Struct No Create";
          return retCode;
        }

        // 回傳某個要求的屬性
        pInfo.Id = m_GetInfoStruct[Index].Id;
        pInfo.Name = m_GetInfoStruct[Index].Name;
        // Like the file counters, this counts reads rather than distinct indexes. An Index past
        // the list ends with code 1000.
        m_InfoGet++;

        retCode = 0;
      }
      catch (Exception e)
      {
        m_AppErrorCode = 1000;
        m_strError = e.Message.ToString();
      }
      return retCode;
    }

    // 初始化
    public uint YouTubeInitialize(ref YOUTUBE_API_INFO apiInfo)
    {
      uint retCode = 1;

      try
      {
        m_DeveloperKey = apiInfo.DeveloperKey;

        // An empty code falls back to "en-US", so a successful call never leaves m_StrCountryCode
        // empty. A null code ends in code 1003.
        if (apiInfo.CountryCode.Equals(""))
        {
          m_StrCountryCode = "en-US";
        }
        else
        {
          m_StrCountryCode = apiInfo.CountryCode;
        }

        retCode = 0;
      }
      catch (NullReferenceException e)
      {
        m_AppErrorCode = 1003;
        m_strError = e.Message.ToString();
      }
      catch (Exception e)
      {
        m_AppErrorCode = 1000;
        m_strError = e.Message.ToString();
      }
      return retCode;
    }

    // 錯誤碼及 App or Http resopnse values
    public uint YouTubeGetErrorCode(uint dwKind, ref string strError)
    {
      uint dwErrCode = 0;

      // Only the two kinds from ComDef are recognised; any other kind returns 0 and leaves
      // strError unchanged. Both kinds return the same message, and reading them does not clear
      // the stored codes.
      if (dwKind == ComDef.AppError)
      {
        dwErrCode = m_AppErrorCode;
        strError = m_strError;
      }
      else if (dwKind == ComDef.HttpError)
      {
        dwErrCode = m_HttpStateCode;
        strError = m_strError;
      }

      return dwErrCode;
    }

    public uint YouTubeTerminate()
    {
      uint retCode = 1;

      if (m_DeveloperKey == "")
      {
        m_AppErrorCode = 1004;
        m_strError = "YouTubeService No Init ";
        return retCode;
      }

      try
      {
        // Termination only clears the key. The tables stay as they are, but the init checks block
        // their use until YouTubeInitialize runs again.
        m_DeveloperKey = "";

        retCode = 0;
      }
      catch (Exception e)
      {
        m_AppErrorCode = 1000;
        m_strError = e.Message.ToString();
      }
      return retCode;
    }

    // Get YouTube Category XML
    public uint YouTubeGetCategory(ref YOUTUBE_ACCOUNT_INFO pAccInfo, ref uint pdwInfoCount, ref string fileName)
    {
      uint retCode = 1;

      if (m_DeveloperKey == "")
      {
        m_AppErrorCode = 1004;
        m_strError = "YouTubeService No Init ";
        return retCode;
      }

      HttpWebRequest wReq;
      HttpWebResponse wResp = null;

      // Maps each supported culture name to the region code that a category's second child must
      // mention for that category to be kept.
      Hashtable hashCC = new Hashtable();

      hashCC.Add("ru-RU", "RU");
      hashCC.Add("zh-TW", "TW");
      hashCC.Add("zh-HK", "HK");
      hashCC.Add("ja-JP", "JP");
      hashCC.Add("ko-KR", "KR");
      hashCC.Add("en-AU", "AU");
      hashCC.Add("en-CA", "CA");
      hashCC.Add("pt-BR", "BR");
      hashCC.Add("de-DE", "DE");
      hashCC.Add("es-ES", "ES");
      hashCC.Add("fr-FR", "FR");
      hashCC.Add("en-IE", "IE");
      hashCC.Add("it-IT", "IT");
      hashCC.Add("es-MX", "MX");
      hashCC.Add("nl-NL", "NL");
      hashCC.Add("en-NZ", "NZ");
      hashCC.Add("pl-PL", "PL");
      hashCC.Add("en-GB", "GB");
      hashCC.Add("en-US", "US");

      try
      {
        // Process-wide setting: requests send their body without first waiting for a 100-Continue
        // reply.
        ServicePointManager.Expect100Continue = false;

        // SetProxy records its own error code, so a failure here just returns 1.
        if (!SetProxy(ref pAccInfo))
        {
          return retCode;
        }

        if (m_StrCountryCode.Equals(""))
        {
          wReq = (HttpWebRequest)HttpWebRequest.Create("http://gdata.youtube.com/schemas/2007/categories.cat");
        }
        else
        {
          wReq = (HttpWebRequest)HttpWebRequest.Create("http://gdata.youtube.com/schemas/2007/categories.cat?hl=" + m_StrCountryCode);
        }

        wReq.Method = "GET";

        wResp = (HttpWebResponse)wReq.GetResponse();
        Stream respStream = wResp.GetResponseStream();

        m_HttpStateCode = (uint)wResp.StatusCode;
        Console.WriteLine(wResp.StatusCode);
        Console.WriteLine(wResp.Server);
        StreamReader catRead = new StreamReader(respStream, Encoding.UTF8);

        XmlDocument xmlCat = new XmlDocument();
        // With no resolver, the loader does not fetch external resources that the document refers
        // to.
        xmlCat.XmlResolver = null;

        xmlCat.Load(catRead);

        ArrayList alCatTerm = new ArrayList();
        ArrayList alCatLabel = new ArrayList();

        string sResultTerm;

        if (fileName.Equals(""))
        {
          fileName = "en-US";
        }

        // Each child of the root is one category; its first attribute is the term kept as Id and
        // its second is the label kept as Name. A category is skipped when its first child is
        // yt:deprecated, or when it has a second child whose first attribute value does not
        // contain the region code for m_StrCountryCode; for "zh-TW" that value must contain "TW".
        // A category with no second child is kept.
        for (int i = 0; i < xmlCat.DocumentElement.ChildNodes.Count; i++)
        {
          if (xmlCat.DocumentElement.ChildNodes[i].ChildNodes[0].Name == "yt:deprecated")
          {
            continue;
          }
          else
          {
            if (xmlCat.DocumentElement.ChildNodes[i].ChildNodes[1] != null)
            {
              sResultTerm = xmlCat.DocumentElement.ChildNodes[i].ChildNodes[1].Attributes[0].Value;

              if (sResultTerm.IndexOf(hashCC[m_StrCountryCode].ToString()) == -1)
              {
                continue;
              }
            }
          }

          alCatTerm.Add(xmlCat.DocumentElement.ChildNodes[i].Attributes[0].Value.ToString());
          alCatLabel.Add(xmlCat.DocumentElement.ChildNodes[i].Attributes[1].Value.ToString());
        }

        // The list is rebuilt from scratch, so reads through YouTubeGetInfoStruct now see
        // categories in place of any language list.
        m_GetInfoStruct = new YOUTUBE_GET_INFO[alCatTerm.Count];

        for (int i = 0; i < alCatTerm.Count; i++)
        {
          m_GetInfoStruct[i].Id = alCatTerm[i].ToString();
          m_GetInfoStruct[i].Name = alCatLabel[i].ToString();
        }

        // The count goes both to the caller and to m_InfoCount, which the info Start, Get and End
        // calls check.
        pdwInfoCount = (uint)alCatTerm.Count;
        m_InfoCount = pdwInfoCount;
        retCode = 0;
      }
      catch (NotSupportedException e)
      {
        m_AppErrorCode = 1005;
        m_strError = e.Message.ToString();
      }
      catch (ArgumentNullException e)
      {
        m_AppErrorCode = 1001;
        m_strError = e.Message.ToString();
      }
      catch (UriFormatException e)
      {
        m_AppErrorCode = 1012;
        m_strError = e.Message.ToString();
      }
      catch (ProtocolViolationException e)
      {
        m_AppErrorCode = 1007;
        m_strError = e.Message.ToString();
      }
      catch (WebException e)
      {
        m_AppErrorCode = 1008;
        m_strError = e.Message.ToString();
      }
      catch (ObjectDisposedException e)
      {
        m_AppErrorCode = 1009;
        m_strError = e.Message.ToString();
      }
      catch (InvalidOperationException e)
      {
        m_AppErrorCode = 1006;
        m_strError = e.Message.ToString();
      }
      catch (IOException e)
      {
        m_AppErrorCode = 1035;
        m_strError = e.Message.ToString();
      }
      catch (ArgumentException e)
      {
        m_AppErrorCode = 1010;
        m_strError = e.Message.ToString();
      }
      catch (XmlException e)
      {
        m_AppErrorCode = 1011;
        m_strError = e.Message.ToString();
      }
      catch (Exception e)
      {
        m_AppErrorCode = 1000;
        m_strError = e.Message.ToString();
      }
      finally
      {
        // Whenever a response was received it is closed here, including after a failed parse.
        if (wResp != null)
        {
          wResp.Close();
        }
      }

      return retCode;
    }

    // 設定Proxy
    private bool SetProxy(ref YOUTUBE_ACCOUNT_INFO pAccInfo)
    {
      bool retCode = false;

      try
      {
        // The choice is written to WebRequest.DefaultWebProxy, so it applies to every later
        // request in the process. 0 sends requests direct, 1 uses the system proxy and 2 builds a
        // proxy from the account fields; any other value leaves the current proxy as it is and
        // still succeeds.
        switch (pAccInfo.ProxyEnable)
        {
          case 0:
            WebRequest.DefaultWebProxy = null;
            break;
          case 1:
            WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
            break;
          case 2:
            // A manual proxy needs an address. An empty port string means the address is used
            // alone; otherwise the port text is parsed as an integer, and text that is not a
            // number ends in code 1000.
            if ((pAccInfo.ProxyAddress == null) || (pAccInfo.ProxyPort == null) || (pAccInfo.ProxyAddress.Length == 0))
            {
              m_AppErrorCode = 1001;
              m_strError = "Argument is Null";

              return retCode;
            }
            WebProxy myProxy;
            if (pAccInfo.ProxyPort.Length == 0)
            {
              myProxy = new WebProxy(pAccInfo.ProxyAddress);
            }
            else
            {
              int port = int.Parse(pAccInfo.ProxyPort);
              myProxy = new WebProxy(pAccInfo.ProxyAddress, port);
            }
            // Requests to local addresses skip the proxy.
            myProxy.BypassProxyOnLocal = true;
            // Credentials are attached only when ProxyLoginEnable is nonzero.
            if (pAccInfo.ProxyLoginEnable != 0)
            {
              myProxy.Credentials = new NetworkCredential(pAccInfo.ProxyLoginName, pAccInfo.ProxyLoginPassword);
            }
            WebRequest.DefaultWebProxy = myProxy;
            break;
        }
        retCode = true;
      }
      catch (ArgumentNullException e)
      {
        retCode = false;
        m_AppErrorCode = 1001;
        m_strError = e.Message.ToString();
      }
      catch (ArgumentException e)
      {
        retCode = false;
        m_AppErrorCode = 1010;
        m_strError = e.Message.ToString();
      }
      catch (UriFormatException e)
      {
        retCode = false;
        m_AppErrorCode = 1012;
        m_strError = e.Message.ToString();
      }
      catch (Exception e)
      {
        retCode = false;
        m_AppErrorCode = 1000;
        m_strError = e.Message.ToString();
      }
      return retCode;
    }

    /// <summary>
    /// Returns 0 without contacting the service; the login name and password are used per request
    /// when InsertAsyncVideo and RetryAsyncVideo build their authenticators.
    /// </summary>
    public uint YouTubeLogin(ref YOUTUBE_ACCOUNT_INFO pAccInfo)
    {
      return (0);
    }

    public uint YouTubeLogout()
    {
      return (0);
    }

    // Open Browser
    public uint YouTubeMyAccount(ref YOUTUBE_ACCOUNT_INFO pAccInfo)
    {
      uint retCode = 1;

      try
      {
        // Process.Start passes the URL to the shell, which opens the default browser; a failure to
        // launch maps to 1020.
        Process.Start("http://www.youtube.com/");
        retCode = 0;
      }
      catch (System.ComponentModel.Win32Exception e)
      {
        m_AppErrorCode = 1020;
        m_strError = e.Message.ToString();
      }
      catch (ObjectDisposedException e)
      {
        m_AppErrorCode = 1009;
        m_strError = e.Message.ToString();
      }
      catch (FileNotFoundException e)
      {
        m_AppErrorCode = 1034;
        m_strError = e.Message.ToString();
      }
      catch (Exception e)
      {
        m_AppErrorCode = 1000;
        m_strError = e.Message.ToString();
      }
      return retCode;
    }

    //取消上傳
    public uint YouTubeUploadCancel()
    {
      uint retCode = 1;

      if (m_DeveloperKey == "")
      {
        m_AppErrorCode = 1004;
        m_strError = "YouTubeService No Init ";
        return retCode;
      }

      lock (m_CancelLockObject)
      {
        // An empty key means no upload has started, so cancel does nothing and still returns 0.
        // m_CancelFlag also stops the upload loop before it starts any further file or retry.
        if (m_CancelKey != "")
        {
          m_CancelFlag = true;
          m_ResumableUploader.CancelAsync(m_CancelKey);
        }
      }
      retCode = 0;
      return retCode;
    }

    public uint YouTubeUpload(ref YOUTUBE_ACCOUNT_INFO pAccInfo, ref YOUTUBE_UPLOAD_INFO pUploadInfo, uint InfoCount, ref int uploadSize, ref int uploadingFileIndex)
    {
      uint retCode = 1;

      Stream fileStream = null;

      long oldPos = 0;
      string exceptionMessage = "";

      // Clearing the flag first means a cancel from an earlier upload does not stop this one.
      m_CancelFlag = false;

      if (m_DeveloperKey == "")
      {
        m_AppErrorCode = 1004;
        m_strError = "YouTubeService No Init ";
        return retCode;
      }

      // A table never set gives 1021, a table with unset slots gives 1027, and an InfoCount of 0
      // gives 1022. InfoCount is how many slots are uploaded, starting at index 0.
      if ((m_FileInfoStruct == null) || (m_FileInfoStruct.Length == 0))
      {
        m_AppErrorCode = 1021;
        m_strError = "Upload File Struct have no set";
        return retCode;
      }

      if (m_UploadFileCount != m_UploadFileSet)
      {
        m_AppErrorCode = 1027;
        m_strError = "Upload File Struct Have No All Set";
        return retCode;
      }

      if (InfoCount == 0)
      {
        m_AppErrorCode = 1022;
        m_strError = "No Upload File";
        return retCode;
      }

      try
      {
        ServicePointManager.Expect100Continue = false;

        if (!SetProxy(ref pAccInfo))
        {
          return retCode;
        }

        // Each call creates a new uploader. Its progress and completion events arrive on other
        // threads and reach this loop only through OnProgress and OnDone.
        m_ResumableUploader = new ResumableUploader(1);

        m_ResumableUploader.AsyncOperationProgress += new AsyncOperationProgressEventHandler(this.OnProgress);
        m_ResumableUploader.AsyncOperationCompleted += new AsyncOperationCompletedEventHandler(this.OnDone);

        int retryNum;
        int fileNo;
        int processFlag;

        for (fileNo = 0; fileNo < InfoCount; fileNo++)
        {
          // Each file starts with 25 retries and no progress mark. The loop writes
          // uploadingFileIndex and uploadSize to the caller through the ref parameters as it runs.
          retryNum = 25;
          oldPos = 0;
          exceptionMessage = "";

          uploadingFileIndex = fileNo;
          uploadSize = 0;

          // processFlag holds the file's outcome: 0 done, 1 failed, 2 cancelled. The key is set
          // and the insert started under m_CancelLockObject, so a cancel either lands before the
          // file starts, giving 2 with no upload, or finds m_CancelKey already naming this file.
          processFlag = 0;
          lock (m_CancelLockObject)
          {
            if (!m_CancelFlag)
            {
              lock (m_NotifyLockObject)
              {
                // Flags left from the previous file are cleared so that an old completion cannot
                // end this file.
                m_NotifyEvent.Reset();
                m_NotifyProgressFlag = false;
                m_NotifyDoneFlag = false;
                m_NotifyPosition = 0;
                m_NotifyUri = null;
                m_NotifyHttpVerb = null;
                m_NotifyCancelFlag = false;
                m_NotifyErrorFlag = false;
              }
              m_CancelKey = fileNo.ToString();
              fileStream = InsertAsyncVideo(ref pAccInfo, ref pUploadInfo, InfoCount, fileNo);
            }
            else
            {
              processFlag = 2;
            }
          }
          if (processFlag == 0)
          {
            bool doneFlag = true;
            do
            {
              // One wake can carry several events, so each pass handles progress first and then
              // completion.
              m_NotifyEvent.WaitOne();
              lock (m_NotifyLockObject)
              {
                if (m_NotifyProgressFlag)
                {
                  m_NotifyProgressFlag = false;
                  // The size is reported in KiB: a position of 5,000,000 bytes gives 4882.
                  uploadSize = (int)(m_NotifyPosition / 1024);

                  // Progress past oldPos, the mark set at the first failure, restores the full
                  // retry count and clears the mark, so the 25 retries are spent only on failures
                  // with no net progress.
                  if (m_NotifyPosition > oldPos)
                  {
                    retryNum = 25;
                    oldPos = 0;
                    exceptionMessage = "";
                  }
                }

                if (m_NotifyDoneFlag)
                {
                  m_NotifyDoneFlag = false;
                  if (fileStream != null)
                  {
                    fileStream.Close();
                    fileStream = null;
                  }
                  // Setting doneFlag to false leaves the wait loop unless a retry is started
                  // below. When both error and cancel are flagged, cancel wins because it is
                  // checked last.
                  doneFlag = false;
                  processFlag = 0;
                  if (m_NotifyErrorFlag)
                  {
                    m_NotifyErrorFlag = false;
                    processFlag = 1;
                  }
                  if (m_NotifyCancelFlag)
                  {
                    m_NotifyCancelFlag = false;
                    processFlag = 2;
                  }
                  if (processFlag == 1)
                  {
                    if (retryNum == 25)
                    {
                      // On the first failure of a run, the mark is rounded up to the next 1 MiB
                      // boundary. A failure at 3,000,000 bytes gives (3,000,000 + 1,048,575) /
                      // 1,048,576 = 3, so oldPos is 3,145,728 and only progress beyond that resets
                      // the count; a failure at 0 gives a mark of 0. The message is kept for the
                      // exception thrown if retries run out.
                      oldPos = ((m_NotifyPosition + 1048576 - 1) / 1048576) * 1048576;    // Retry Setting
                      exceptionMessage = m_ExceptionMessage;
                    }
                    // With retries left, the upload resumes from the last reported position when a
                    // session address is known; otherwise the whole file starts again. After 25
                    // failed retries doneFlag stays false and the file ends with 1.
                    if (retryNum > 0)
                    {
                      doneFlag = true;
                      retryNum--;
                      // As at a file's start, a cancel either lands before the retry and ends the
                      // file as cancelled, or comes after m_CancelKey names the retry and aborts it.
                      lock (m_CancelLockObject)
                      {
                        if (m_CancelFlag)
                        {
                          doneFlag = false;
                          processFlag = 2;
                        }
                        else if ((m_NotifyPosition > 0) && (m_NotifyUri != null))
                        {
                          fileStream = RetryAsyncVideo(ref pAccInfo, fileNo);
                        }
                        else
                        {
                          fileStream = InsertAsyncVideo(ref pAccInfo, ref pUploadInfo, InfoCount, fileNo);
                        }
                      }
                    }
                  }
                }
              }
            } while (doneFlag);
          }
          // The loop stops at the first file that does not finish: that file and every later one
          // up to InfoCount get its code, and the index moves past the end. A failure is then
          // raised as a WebException carrying the saved message, so the call returns 1 with code
          // 1008, while a cancel returns 0.
          m_FileInfoStruct[fileNo].ResultCode = (uint)processFlag;
          if (processFlag != 0)
          {
            fileNo++;
            for (; fileNo < InfoCount; fileNo++)
            {
              m_FileInfoStruct[fileNo].ResultCode = (uint)processFlag;
            }
            if (processFlag == 1)
            {
              throw new WebException(exceptionMessage);
            }
          }
        }
        retCode = 0;
      }
      catch (ArgumentException e)
      {
        m_AppErrorCode = 1010;
        m_strError = e.Message.ToString();
      }
      catch (ObjectDisposedException e)
      {
        m_AppErrorCode = 1009;
        m_strError = e.Message.ToString();
      }
      catch (WebException e)
      {
        m_AppErrorCode = 1008;
        m_strError = e.Message.ToString();
      }
      catch (InvalidOperationException e)
      {
        m_AppErrorCode = 1006;
        m_strError = e.Message.ToString();
      }
      catch (Exception e)
      {
        m_AppErrorCode = 1000;
        m_strError = e.Message.ToString();
      }

      // A stream left open by an exception is closed here.
      if (fileStream != null)
      {
        fileStream.Close();
      }
      GC.Collect();

      // The browser opens only when AfterFlag is 1 and the first slot finished with 0. A launch
      // failure there overwrites the stored error code but not the return value.
      if (pUploadInfo.AfterFlag == 1 && m_FileInfoStruct[0].ResultCode == 0)
      {
        YouTubeMyAccount(ref pAccInfo);
      }
      return retCode;
    }

    private Stream InsertAsyncVideo(ref YOUTUBE_ACCOUNT_INFO pAccInfo, ref YOUTUBE_UPLOAD_INFO pUploadInfo, uint InfoCount, int InfoNo)
    {
      // Credentials from the account info and the developer key are attached to every insert.
      Google.GData.Client.Authenticator auth = new Google.GData.Client.ClientLoginAuthenticator(ComDef.AppName, ServiceNames.YouTube, pAccInfo.LoginName, pAccInfo.LoginPassword);
      auth.DeveloperKey = m_DeveloperKey;
      Google.YouTube.Video vidEntry = new Google.YouTube.Video();

      // With SerialNo 1, each title gets "#" plus its 1-based position, and the room kept for the
      // suffix is sized for InfoCount + 1. For InfoCount 9 the reserve is "#10", 3 characters, so
      // a 59-character title is cut to 57 before "#" and the number are added; titles that fit are
      // only extended.
      if (pUploadInfo.SerialNo == 1)
      {
        string titleSN = "#" + Convert.ToString(InfoCount + 1);

        if ((pUploadInfo.Title.Length + titleSN.Length) > 60)
        {
          vidEntry.Title = pUploadInfo.Title.Remove(60 - titleSN.Length) + "#" + Convert.ToString(InfoNo + 1);
        }
        else
        {
          vidEntry.Title = pUploadInfo.Title + "#" + Convert.ToString(InfoNo + 1);
        }
      }
      else
      {
        vidEntry.Title = pUploadInfo.Title;  // YouTube 的 Title 不能超過 60 Bytes
      }

      vidEntry.Description = pUploadInfo.Caption; // YouTube 的 Content 不能超過 2000 Bytes
      // Spaces in the tag text become commas, so "cat dog" is sent as "cat,dog".
      vidEntry.Keywords = pUploadInfo.Tag.Replace(' ', ',');

      vidEntry.Tags.Add(new Google.GData.Extensions.MediaRss.MediaCategory(pUploadInfo.CategoryId));
      vidEntry.Private = pUploadInfo.OpenFlag != 0; // YouTube 預設為 公開，私人(只有分享的人才可看到)要另外指定

      // The content type is chosen from the file name's extension.
      vidEntry.MediaSource = new MediaFileSource(m_FileInfoStruct[InfoNo].strFileName, MediaFileSource.GetContentTypeForFileName(m_FileInfoStruct[InfoNo].strFileName));
      // This link, marked with the create-media relation, tells the uploader which user feed to
      // create the video in through the resumable protocol.
      AtomLink linkAuto = new AtomLink("http://uploads.gdata.youtube.com/resumable/feeds/api/users/" + pAccInfo.LoginName + "/uploads");
      linkAuto.Rel = ResumableUploader.CreateMediaRelation;
      vidEntry.YouTubeEntry.Links.Add(linkAuto);

      // m_CancelKey goes as the user-state token, which CancelAsync in YouTubeUploadCancel names
      // to stop this operation.
      m_ResumableUploader.InsertAsync(auth, vidEntry.YouTubeEntry, m_CancelKey);

      // The upload loop closes this returned stream once the file completes.
      return vidEntry.MediaSource.GetDataStream();
    }

    private Stream RetryAsyncVideo(ref YOUTUBE_ACCOUNT_INFO pAccInfo, int InfoNo)
    {
      Google.GData.Client.Authenticator auth = new Google.GData.Client.ClientLoginAuthenticator(ComDef.AppName, ServiceNames.YouTube, pAccInfo.LoginName, pAccInfo.LoginPassword);
      auth.DeveloperKey = m_DeveloperKey;

      // The file is reopened and positioned at the last reported byte offset. ResumeAsync then
      // continues the same session with the address and verb from the last progress event. The
      // notify fields are read without locking here because the caller already holds
      // m_NotifyLockObject.
      string contentType = MediaFileSource.GetContentTypeForFileName(m_FileInfoStruct[InfoNo].strFileName);
      MediaFileSource fileSource = new MediaFileSource(m_FileInfoStruct[InfoNo].strFileName, contentType);
      Stream fileStream = fileSource.GetDataStream();
      fileStream.Seek(m_NotifyPosition, SeekOrigin.Begin);

      m_ResumableUploader.ResumeAsync(auth, m_NotifyUri, m_NotifyHttpVerb, fileStream, contentType, m_CancelKey);

      return fileStream;
    }

    private void OnProgress(object sender, AsyncOperationProgressEventArgs e)
    {
      // Runs on the uploader's thread and only stores the latest position and session details
      // before signalling, so every decision stays in the upload loop.
      lock (m_NotifyLockObject)
      {
        m_NotifyProgressFlag = true;
        m_NotifyPosition = e.Position;
        m_NotifyUri = e.Uri;
        m_NotifyHttpVerb = e.HttpVerb;
      }
      m_NotifyEvent.Set();
    }

    private void OnDone(object sender, AsyncOperationCompletedEventArgs e)
    {
      lock (m_NotifyLockObject)
      {
        // Marks completion and whether it was cancelled, and an error also keeps its message. A
        // successful completion does not reset the error flag; only the loop clears it.
        m_NotifyDoneFlag = true;
        m_NotifyCancelFlag = e.Cancelled;
        if (e.Error != null)
        {
          m_NotifyErrorFlag = true;
          m_ExceptionMessage = e.Error.Message;
        }
      }
      m_NotifyEvent.Set();
    }

    public uint YouTubeGetLanguage(ref YOUTUBE_ACCOUNT_INFO pAccInfo, ref uint pdwInfoCount, ref string fileName)
    {
      #region Check is No Language
      // Fills a fixed list of 18 cultures without checking initialization or using its arguments,
      // and always returns 0. Every Id here is also a key in the region table of
      // YouTubeGetCategory, which adds only "en-US".
      pdwInfoCount = 18;
      m_InfoCount = 18;
      m_GetInfoStruct = new YOUTUBE_GET_INFO[18];

      m_GetInfoStruct[0].Id = "ru-RU";
      m_GetInfoStruct[0].Name = "Russian";
      m_GetInfoStruct[1].Id = "zh-TW";
      m_GetInfoStruct[1].Name = "Traditional Chinese";
      m_GetInfoStruct[2].Id = "zh-HK";
      m_GetInfoStruct[2].Name = "Hong Kong Chinese";
      m_GetInfoStruct[3].Id = "ja-JP";
      m_GetInfoStruct[3].Name = "Japanese";
      m_GetInfoStruct[4].Id = "ko-KR";
      m_GetInfoStruct[4].Name = "Korean";
      m_GetInfoStruct[5].Id = "en-AU";
      m_GetInfoStruct[5].Name = "English Australian";
      m_GetInfoStruct[6].Id = "en-CA";
      m_GetInfoStruct[6].Name = "English Canadian";
      m_GetInfoStruct[7].Id = "pt-BR";
      m_GetInfoStruct[7].Name = "Portuguese Brazilian";
      m_GetInfoStruct[8].Id = "de-DE";
      m_GetInfoStruct[8].Name = "German";
      m_GetInfoStruct[9].Id = "es-ES";
      m_GetInfoStruct[9].Name = "Spanish";
      m_GetInfoStruct[10].Id = "fr-FR";
      m_GetInfoStruct[10].Name = "French";
      m_GetInfoStruct[11].Id = "en-IE";
      m_GetInfoStruct[11].Name = "English Irish";
      m_GetInfoStruct[12].Id = "it-IT";
      m_GetInfoStruct[12].Name = "Italian";
      m_GetInfoStruct[13].Id = "es-MX";
      m_GetInfoStruct[13].Name = "Spanish Mexican";
      m_GetInfoStruct[14].Id = "nl-NL";
      m_GetInfoStruct[14].Name = "Netherland";
      m_GetInfoStruct[15].Id = "en-NZ";
      m_GetInfoStruct[15].Name = "English New Zealand";
      m_GetInfoStruct[16].Id = "pl-PL";
      m_GetInfoStruct[16].Name = "Polish";
      m_GetInfoStruct[17].Id = "en-GB";
      m_GetInfoStruct[17].Name = "English Great Britain";

      return 0;
      #endregion
    }
  }
}
