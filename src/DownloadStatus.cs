/*
 * Declares an enum of six download status values.
 */
namespace 下载器
{
    // 下载状态枚举
    public enum DownloadStatus
    {
        /// <summary>
        /// Being first, Waiting equals zero, the default for an unset status.
        /// </summary>
        Waiting,
        Downloading,
        Paused,
        Completed,
        Failed,
        Cancelled
    }

}
