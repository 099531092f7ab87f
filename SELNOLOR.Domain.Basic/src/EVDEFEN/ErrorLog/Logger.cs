namespace EVDEFEN.ErrorLog
{
    using System;
    using System.IO;

    /// <summary>
    /// Writes an error's text file under the application's ErrorLogs folder, one folder per service
    /// and application, one file per name (the same name appends).
    /// </summary>
    public static class Logger
    {
        public static void WriteLog(string strService, string strApplication, string strFileName, string strMethod, string strText, string strExtension)
        {
            string strFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ErrorLogs", strService, strApplication);
            Directory.CreateDirectory(strFolder);
            File.AppendAllText(Path.Combine(strFolder, strFileName + "." + strExtension),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + strMethod + Environment.NewLine + strText + Environment.NewLine);
        }
    }
}
