namespace IxbeLor.Core.Utils
{
    /// <summary>
    /// The interface is for converting URL to file path.
    /// </summary>
    public interface IPathFormatter
    {
        string URLToFileName(string url);

        /// <summary>
        /// Unlike URLToFileName, this also takes the basePath the file path is built under.
        /// </summary>
        string URLToFullPath(string basePath, string url);
    }
}
