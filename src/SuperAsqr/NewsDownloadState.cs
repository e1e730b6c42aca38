/*
 * Records the news download outcome, with None as the zero default.
 */
namespace SuperAsqr
{
    public enum NewsDownloadState
    {
        None,
        Downloaded,
        DownloadError
    }
}
