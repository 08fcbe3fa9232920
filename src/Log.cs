using System;
using System.IO;

namespace UHFReader288Demo
{
    public static class Log
    {
        /// <summary>Appends the exception with its time to error.log beside the program.</summary>
        public static void WriteException(Exception err)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "error.log");
            File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + err + Environment.NewLine);
        }
    }
}
