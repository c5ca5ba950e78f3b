// Stand-in for the download interface of the maker's library TS.Base, which cannot be had here.
// The host product hands its implementation to iTunesFixHelper.Init; only the member that the
// repair window calls.
namespace TS.Base.Download
{
    public interface IDownload
    {
        /// <summary>Downloads url to filePath; true when the whole file was saved.</summary>
        bool DownloadFile(string url, string filePath);
    }
}
