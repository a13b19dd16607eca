using System;
using System.IO;
using System.Text;

namespace DorveTec.ServiceBus
{
    /// <summary>
    /// Writes timestamped log lines to the console.
    /// </summary>
    public class Logger
    {
        private static readonly Logger _instance = new Logger();

        public static Logger Instance
        {
            get { return _instance; }
        }

        public void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void Warn(string message)
        {
            Write("WARN", message);
        }

        public void Error(string message, Exception exception)
        {
            Write("ERROR", string.Format("{0}{1}{2}", message, Environment.NewLine, exception));
        }

        /// <summary>
        /// Logs the body text when Config.LogMessageBodies is on; the stream is left at position 0
        /// either way, ready to be sent.
        /// </summary>
        public static void LogMessageBody(Stream messageBody)
        {
            messageBody.Seek(0, SeekOrigin.Begin);
            if (Config.LogMessageBodies)
            {
                using (var reader = new StreamReader(messageBody, Encoding.UTF8, true, 1024, true))
                {
                    Instance.Debug(string.Format("Message body: {0}", reader.ReadToEnd()));
                }
                messageBody.Seek(0, SeekOrigin.Begin);
            }
        }

        private static void Write(string level, string message)
        {
            Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}", DateTime.Now, level, message);
        }
    }
}
