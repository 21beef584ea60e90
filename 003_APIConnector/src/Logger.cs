/*
 * Writes text to one file path fixed at construction, opening and closing the file on every call.
 * Write replaces the file and adds a newline, Append adds a line at the end, OverWrite replaces
 * the file without a newline, and WrapText appends without one.
 */
using System;
using System.IO;

namespace APIConnector
{
    public class Logger : IDisposable
    {
        private string filepath = string.Empty;

        private static Logger appLogger;

        /// <summary>
        /// The first call's path wins; later calls with a different path still get the original
        /// logger.
        /// </summary>
        public static Logger GetInstance(string filePath)
        {
            if (appLogger == null)
            {
                appLogger = new Logger(filePath);
            }

            return appLogger;
        }

        public static void Log(string message)
        {

        }

        public Logger(string filePath)
        {
            filepath = filePath;
        }


        public void Dispose()
        {

        }

        public void Write(string content)
        {
            using (StreamWriter sw = File.CreateText(filepath))
            {
                sw.WriteLine(content);
            }
        }

        public void Append(string content)
        {
            using (StreamWriter sw = File.AppendText(filepath))
            {
                sw.WriteLine(content);
            }
        }

        public void OverWrite(string content)
        {
            File.WriteAllText(filepath, content);
        }

        public void WrapText(string content)
        {
            using (StreamWriter sw = File.AppendText(filepath))
            {
                sw.Write(content);
            }
        }

    }
}
