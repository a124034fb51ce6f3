using System.IO;

/// <summary>
/// Puts a fully written temporary file in the place of its destination.
/// </summary>
public static class FileHelper
{
    public static void ReplaceFile(string source, string destination)
    {
        if (File.Exists(destination))
        {
            File.Replace(source, destination, null);
        }
        else
        {
            File.Move(source, destination);
        }
    }
}
