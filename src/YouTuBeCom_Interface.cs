/*
 * Declares the COM interface that the host calls on ComExport. It is dual, so callers can bind
 * through the vtable or through IDispatch, and the GUID fixes the interface's identity for
 * registered clients. Each method returns a uint that callers treat as 0 for success. After a
 * failure, YouTubeGetErrorCode gives the details. Lists cross the boundary as indexed Start, item
 * and End passes rather than arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace YouTuBeCom
{
  [GuidAttribute("7C3D1A52-4E2B-4F0A-9B1E-2D6A8C5F3E10")]
  [InterfaceType(ComInterfaceType.InterfaceIsDual)]
  public interface YouTuBeCom_Interface
  {
    uint YouTubeInitialize(ref YOUTUBE_API_INFO apiInfo);
    uint YouTubeTerminate();
    uint YouTubeGetErrorCode(uint dwKind, ref string strError);
    uint YouTubeGetLanguage(ref YOUTUBE_ACCOUNT_INFO pAccInfo, ref uint pdwInfoCount, ref string fileName);
    uint YouTubeGetCategory(ref YOUTUBE_ACCOUNT_INFO pAccInfo, ref uint pdwInfoCount, ref string fileName);
    uint YouTubeGetInfoStructStart();
    uint YouTubeGetInfoStruct(uint Index, ref YOUTUBE_GET_INFO pInfo);
    uint YouTubeGetInfoStructEnd();
    uint YouTubeSetFileUploadCount(uint fileCount);
    uint YouTubeSetFileUploadStructStart();
    uint YouTubeSetFileUploadStruct(uint Index, ref YOUTUBE_FILE_INFO pFileInfo);
    uint YouTubeSetFileUploadStructEnd();
    uint YouTubeGetFileUploadStructStart();
    uint YouTubeGetFileUploadStruct(uint Index, ref YOUTUBE_FILE_INFO pFileInfo);
    uint YouTubeGetFileUploadStructEnd();
    uint YouTubeLogin(ref YOUTUBE_ACCOUNT_INFO pAccInfo);
    uint YouTubeLogout();
    /// <summary>
    /// uploadSize and uploadingFileIndex are written while the call runs, so another thread can
    /// watch the progress; the tests read uploadSize while the upload is still going.
    /// </summary>
    uint YouTubeUpload(ref YOUTUBE_ACCOUNT_INFO pAccInfo, ref YOUTUBE_UPLOAD_INFO pUploadInfo, uint InfoCount, ref int uploadSize, ref int uploadingFileIndex);
    uint YouTubeUploadCancel();
    uint YouTubeMyAccount(ref YOUTUBE_ACCOUNT_INFO pAccInfo);
  }

  // COM source interface of ComExport; it raises no event.
  [GuidAttribute("9A4F2E61-3B7C-4D8E-A5F0-1C2B3D4E5F60")]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  public interface YouTuBeCom_Events
  {
  }
}
