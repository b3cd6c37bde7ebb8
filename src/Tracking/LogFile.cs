/*
 * Buffers log lines in a local file and hands them, gzipped, to an upload callback. AddEntry
 * prefixes each message with time, user id and type and writes it immediately. NeedsFlushing tells
 * the caller when to call Upload, which closes, compresses and deletes the file before passing the
 * bytes on. In the editor no file is used and each message goes straight to the callback, and a
 * file already at the path when a new one is needed is marked and uploaded first.
 */
using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.GZip;
using UnityEngine;

namespace Tracking
{
    public class LogFile
    {
        /// <summary>
        /// Compared with currentCharCount, which includes the prefix of each entry.
        /// </summary>
        private const int MaxCharsBeforeFlush = 40000;

        private readonly SendCallback onUpload;

        private readonly string filepath;

        private StreamWriter currentFile;

        private int currentEntryCount = 0;

        private int currentCharCount = 0;

        private double lastFlushTime;

        /// <summary>
        /// Upload's own onComplete runs only when the receiver invokes the onComplete it is given.
        /// </summary>
        public delegate void SendCallback(byte[] data, Action onComplete);

        public LogFile(string directory, string baseFilename, SendCallback onSend)
        {
            onUpload = onSend;
            string filename = string.Format("{0}.log", baseFilename);
            filepath = Path.Combine(directory, filename);
            lastFlushTime = Time.time;
        }

        public bool NeedsFlushing
        {
            get
            {
                if (Utils.IsEditor)
                {
                    return false;
                }

                // More than 60 seconds of Time.time since the last upload forces a flush even for
                // a small file.
                if ((Time.time - lastFlushTime) > 60)
                {
                    return true;
                }

                return currentCharCount > MaxCharsBeforeFlush;
            }
        }

        public void AddEntry(string time, string userId, string type, string message, string lastSessionUserId)
        {
            if (string.IsNullOrEmpty(message)) return;

            // The prefix looks like "[time] userid=[id] type: " and counts toward the flush
            // threshold.
            message = GenerateMessagePrefix(time, userId, type) + message;
            currentCharCount += message.Length;

            if (Utils.IsEditor)
            {
                var bytes = new UTF8Encoding().GetBytes(message);
                if (onUpload != null)
                {
                    onUpload(bytes, () => { });
                }
            }
            else
            {
                // The file is opened lazily on the first entry after construction or after an
                // upload.
                if (currentFile == null)
                {
                    CreateFile(time, type, lastSessionUserId);
                }

                currentFile.WriteLine(message);
                // Flushing each line keeps the file complete on disk if the process stops
                // abruptly.
                currentFile.Flush();
            }
        }

        public void Upload(Action onComplete)
        {
            // The timer restarts even when there is nothing to send.
            lastFlushTime = Time.time;
            if (currentFile == null)
            {
                if (onComplete != null) onComplete();
                return;
            }

            currentFile.Flush();

            currentFile.Close();
            byte[] bytes = null;

            // Create a GZip of the log file for upload.
            var zipFilepath = filepath + ".gz";
            try
            {
                if (File.Exists(zipFilepath)) File.Delete(zipFilepath);
                using (FileStream fOut = File.Create(zipFilepath))
                {
                    using (GZipOutputStream gzOut = new GZipOutputStream(fOut))
                    {
                        using (FileStream logFile = File.OpenRead(filepath))
                        {
                            gzOut.SetLevel(3);
                            byte[] data = new byte[4096];
                            StreamUtils.Copy(logFile, gzOut, data);
                            gzOut.IsStreamOwner = true; // gzOut would have been a using as well, but it follows logFile.
                        }
                    }
                }

                bytes = File.ReadAllBytes(zipFilepath);
                File.Delete(zipFilepath);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                if (onComplete != null)
                {
                    onComplete();
                }
            }
            finally
            {
                // Both the plain and the compressed files are removed whether or not compression
                // succeeded.
                File.Delete(filepath);
                File.Delete(zipFilepath);
            }
            // Cleared so the next AddEntry creates a fresh file.
            currentFile = null;

            if (onUpload == null)
            {
                if (onComplete != null) onComplete();
            }
            else
            {
                onUpload(bytes, () =>
                {
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                });
            }

        }

        public void Discard()
        {
            if (currentFile == null)
            {
                return;
            }

            currentFile.Close();
            currentFile = null;
            // Unlike Upload, the buffered entries are dropped without being sent.
            File.Delete(filepath);
        }

        private void CreateFile(string time, string type, string lastSessionUserId)
        {
            // If the log file already exists then upload it.  This could mean we crashed.
            if (File.Exists(filepath))
            {
                // The existing file is reopened to add an end marker under the previous session's
                // user id, then uploaded, which also closes and deletes it before a fresh file is
                // opened.
                currentFile = File.AppendText(filepath);
                currentFile.WriteLine(GenerateMessagePrefix(time, lastSessionUserId, type) + "Unexpected close");
                Upload(null);
            }
            currentFile = File.AppendText(filepath);
            // Counters restart with each new file.
            currentEntryCount = 0;
            currentCharCount = 0;
        }

        private static string GenerateMessagePrefix(string time, string userId, string type)
        {
            return string.Format("[{0}] userid=[{1}] {2}: ", time, userId, type);
        }
    }
}
