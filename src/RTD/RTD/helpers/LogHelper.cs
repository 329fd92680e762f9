/*
 * Appends each message to the file at Connect.strPath as one line, prefixed with the time of day
 * but no date.
 */
using System;
using System.IO;

namespace MelleNix
{
    static class LogHelper
    {
        public static void AddMessageToLog(string strMsg)
        {
            try
            {
                File.AppendAllText(Connect.strPath, $"{DateTime.Now.ToString("HH:mm:ss tt")} : {strMsg}\n");
            }
            catch (Exception) 
            {
                // When the append throws, the message is dropped; an empty file is created only if
                // the path's root directory exists and the file is missing.
                string strDirName = Directory.GetDirectoryRoot(Connect.strPath);
                if (Directory.Exists(strDirName))
                {
                    if (!File.Exists(Connect.strPath))
                    {
                        File.Create(Connect.strPath).Dispose();
                    }
                }
            }
        }
    }
}
