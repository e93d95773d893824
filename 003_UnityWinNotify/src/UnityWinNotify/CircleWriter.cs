/*
 * Sends console output to a log file in the working directory, which starts empty on each run.
 * WriteLine(string) adds a timestamp and counts lines. After 2000 lines it moves the file position
 * back to the start, so later lines are written over the oldest ones.
 */
using System;
using System.IO;
using System.Text;

namespace UnityWinNotify
{
    public class CircleWriter : TextWriter
    {
        private const int MaxLogLines = 2000;
        private const string LogFilePath = "winNotifyLog.log";
        private StreamWriter _writer;
        private FileStream _fs;

        public override Encoding Encoding
        {
            get { return _writer.Encoding; }
        }

        private int _currentLine;

        public CircleWriter()        {
            if (File.Exists(LogFilePath))
            {
                File.Delete(LogFilePath);
            }

            // FileShare.ReadWrite lets other programs open the log while it is being written.
            _fs = new FileStream(LogFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            _writer = new StreamWriter(_fs);
            // AutoFlush empties the writer's buffer after each write, so the Seek in WriteLine
            // sets where the next line is written.
            _writer.AutoFlush = true;


        }

        /// <summary>
        /// The other Write overloads inherited from TextWriter end up here, so their text reaches
        /// the file without a timestamp.
        /// </summary>
        public override void Write(char value)        {
            _writer.Write(value);
        }

        public override void WriteLine(string value)        {
            _writer.WriteLine("["+DateTime.Now.ToString("yy-MM-dd HH:mm:ss.ff")+"] "+ value);
            if (++_currentLine > MaxLogLines)
            {
                _currentLine = 0;
                _fs.Seek(0, SeekOrigin.Begin);
            }
        }

        public override void Flush()        {
            _writer.Flush();
        }

        public override void Close()        {
            _writer.Close();
            _fs.Close();
        }

        /// <summary>
        /// 写log到文件
        /// </summary>
        public static void SetUpConsoleOutput()        {
           CircleWriter writer = new CircleWriter();
            // From here on, every Console.WriteLine(string) call in the program goes to the log
            // with a timestamp.
            Console.SetOut(writer);
            writer.WriteLine("Log Start...");
        }
        
    }



}
