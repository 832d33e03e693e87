/*
 * Holds the constants and the data structs that pass between the host and ComExport. Sequential
 * layout keeps the fields in their declared order, so the structs marshal field by field in that
 * order. Strings carry text, and uint fields carry flags, counts and codes.
 */
using System;
using System.Runtime.InteropServices;

namespace YouTuBeCom
{
  public class ComDef
  {
    // The two kinds of YouTubeGetErrorCode
    public const uint AppError = 0;
    /// <summary>
    /// The tests expect any kind other than these two to return 0 and to leave the string argument
    /// as it was.
    /// </summary>
    public const uint HttpError = 1;

    // Application name handed to the sign-in
    public const string AppName = "YouTuBeCom";
  }

  [StructLayout(LayoutKind.Sequential)]
  public struct YOUTUBE_API_INFO
  {
    public string DeveloperKey;
    public string CountryCode;
  }

  [StructLayout(LayoutKind.Sequential)]
  public struct YOUTUBE_ACCOUNT_INFO
  {
    public string LoginName;
    public string LoginPassword;
    public uint ProxyEnable;
    public string ProxyAddress;
    public string ProxyPort;
    public uint ProxyLoginEnable;
    public string ProxyLoginName;
    public string ProxyLoginPassword;
  }

  [StructLayout(LayoutKind.Sequential)]
  public struct YOUTUBE_UPLOAD_INFO
  {
    public string Title;
    public string Caption;
    public string Tag;
    public string CategoryId;
    public uint OpenFlag;
    public uint SerialNo;
    public uint AfterFlag;
  }

  [StructLayout(LayoutKind.Sequential)]
  public struct YOUTUBE_FILE_INFO
  {
    public string strFileName;
    /// <summary>
    /// Filled in by YouTubeSetFileUploadStruct in KiB, rounded down: the tests turn a 5000-byte
    /// file into 4.
    /// </summary>
    public uint FileSize;
    public uint ResultCode;
  }

  [StructLayout(LayoutKind.Sequential)]
  public struct YOUTUBE_GET_INFO
  {
    public string Id;
    public string Name;
  }
}
