/*
 * Three download states: in progress, completed or interrupted.
 */
namespace BrowserPro.Models
{
    public enum DownloadState
    {
        InProgress,
        Completed,
        Interrupted
    }
}
