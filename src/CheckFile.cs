using System;

// Result of CheckFile.FileOK: whether an uploaded file may be stored, and why not.
public class CheckFileResponse
{
    public bool FileOK;
    public string ErrorText = "";
}

// Checks an uploaded file on the server: its size, its type and the length of its name.
public class CheckFile
{
    public const int MaxFileSize = 4 * 1024 * 1024;
    public const int MaxFileNameLength = 100;

    // Extensions of files that may hold server side code.
    private static readonly string[] serverSideExtensions = { ".asp", ".aspx", ".asa", ".asax", ".ascx", ".ashx", ".asmx", ".axd", ".config", ".cs", ".vb", ".dll",
        ".exe", ".com", ".bat", ".cmd", ".sh", ".cgi", ".pl", ".py", ".rb", ".jsp", ".php", ".php3", ".php4", ".php5", ".phtml", ".shtml", ".htm", ".html", ".js", ".vbs" };

    public CheckFileResponse FileOK(int contentLength, byte[] fileBytes, string extension, int fileNameLength)
    {
        CheckFileResponse response = new CheckFileResponse();
        if (contentLength <= 0 || fileBytes == null || fileBytes.Length == 0)
            response.ErrorText = "Filen er tom eller blev ikke modtaget.";
        else if (contentLength > MaxFileSize)
            response.ErrorText = "Filen er for stor. Den må højst fylde " + (MaxFileSize / 1024 / 1024) + " MB.";
        else if (Array.IndexOf(serverSideExtensions, extension) >= 0)
            response.ErrorText = "Filtypen " + extension + " må ikke uploades.";
        else if (fileNameLength > MaxFileNameLength)
            response.ErrorText = "Filnavnet er for langt. Det må højst være " + MaxFileNameLength + " tegn.";
        else
            response.FileOK = true;
        return response;
    }
}
