/*
 * Static helpers for reading a file's whole text, creating a folder, and joining a folder and file
 * name with a backslash. GetFullFileNameBy rejects combined names of 260 characters or more with a
 * message box and an exception. It then creates the folder, and logs any failure as a warning
 * before rethrowing it.
 */
namespace ArcAir.FileLayer;

using Serilog;
using System;
using System.Threading;
using System.Windows;

using IOPath = System.IO.Path;
using System.IO;

public abstract class CommonFileFunctions
{
    /// <summary>
    /// The logger is created on first use; PublicationOnly may build it on several threads at once
    /// but keeps only one instance.
    /// </summary>
    private static readonly Lazy<ILogger> appLog = new Lazy<ILogger>(Log.ForContext<CommonFileFunctions>, LazyThreadSafetyMode.PublicationOnly);

    public static string LoadJsonBy(string path)
    {
        using var sr = new StreamReader(path);

        return sr.ReadToEnd();
    }

    public static void EnsureDirectoryExists(string path)
    {
        var filePath = new FileInfo(path);
        // FileInfo.Exists is false for a directory, so an existing folder also reaches
        // CreateDirectory, which leaves it unchanged.
        if (!filePath.Exists)
        {
            Directory.CreateDirectory(path);
        }
    }
    
    public static string GetFullFileNameBy(string path, string fileName)
    {
        try
        {
            var fullFileName = path + @"\" + fileName;
            // Example: a 250-character path plus the separator plus a 9-character name gives 260,
            // which is rejected.
            if (fullFileName.Length >= 260)
            {
                MessageBox.Show("Name kann auf Grund der MAXPATH Beschränkung nicht verwendet werden. Bitte geben Sie einen kürzeren Namen ein.");
                throw new Exception("Name kann auf Grund der MAXPATH Beschränkung nicht verwendet werden. Bitte geben Sie einen kürzeren Namen ein.");
            }
            EnsureDirectoryExists(path);
            return fullFileName;
        }
        catch (Exception exception)
        {
            var message = "Datei kann nicht angelegt werden. Bitte prüfen Sie den Dateinamen (unzulässige Zeichen)" + Environment.NewLine + Environment.NewLine + @"Pfad: {0}" + Environment.NewLine + Environment.NewLine
                          + "Dateiname: {1}";
            var logMessage = string.Format(message, path, fileName);
            if (appLog.Value.IsEnabled(Serilog.Events.LogEventLevel.Warning))
            {
                appLog.Value.Warning(exception, logMessage);
            }

            // A bare throw keeps the original stack trace for the caller.
            throw;
        }
    }
}
