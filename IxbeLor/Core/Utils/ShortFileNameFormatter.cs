/*
 * Names cache files by the last segment of the URL's path, dropping folders and query, so URLs
 * with the same file name share one file.
 */
using System;
using System.IO;
namespace IxbeLor.Core.Utils {
    public class ShortFileNameFormatter : IPathFormatter {
        public string URLToFileName(string url) {
            return Path.GetFileName(new Uri(url).LocalPath);
        }

        public string URLToFullPath(string basePath, string url) {
            return Path.Combine(basePath, URLToFileName(url));
        }

    }
}
