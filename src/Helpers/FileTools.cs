/*
 * Turns an absolute path into one relative to basePath, using backslashes and a leading ".\"
 * unless it starts with a dot.
 */
using System;

namespace QuaveVex.Revit.XRAY.Helpers
{
    public static class FileTools
    {
        public static string GetRelativePath(string fullPath, string basePath)
        {
            try
            {
                Uri pathUri = new Uri(basePath);
                Uri folderUri = new Uri(fullPath);
                Uri relativeUri = pathUri.MakeRelativeUri(folderUri);
                string urlPath = Uri.UnescapeDataString(relativeUri.ToString().Replace("/", "\\"));
                // When both paths are equal the relative text is empty, Substring throws, and the
                // catch returns fullPath unchanged, as it does for any path Uri cannot parse.
                if (urlPath.Substring(0, 1) != ".") urlPath = ".\\" + urlPath;
                return urlPath;
            }
            catch (Exception)
            {
                return fullPath;
            }
        }
    }
}
