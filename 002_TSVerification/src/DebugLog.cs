/*
 * Writes a debug log to a file in the user's temp folder; Open must succeed before Write and
 * WriteLine output anything, and Close ends the stream.
 */
using System;
using System.Text;
using System.IO;
using System.Media;
namespace TSVerification
{
    /// <summary>
    /// デバッグログ表示
    /// </summary>
    public class DebugLog
    {
        /// <summary>
        /// Set by Open and cleared by Close; every write and Close check it, so calls made while it
        /// is false leave the stream untouched.
        /// </summary>
        public bool m_bOpen;            //log Open成功かどうか

        private StreamWriter m_sw;  //出力ストリーム
    

    /// <summary>
    /// ログ出力のオープン
    /// </summary>
        public bool Open()
        {
            var TempFolder = Path.GetTempPath();
            var LogFileName = TempFolder + "TSVerication.log";
            try
            {
                // Append is false, so each Open overwrites the previous log; the text is UTF-16,
                // and AutoFlush pushes every write to the file at once.
                m_sw = new StreamWriter(LogFileName, false, System.Text.Encoding.Unicode);
                m_sw.AutoFlush = true;
                m_bOpen = true;
            }
            catch (Exception)
            {
                m_bOpen = false;
            }
            return m_bOpen;

        }
        /// <summary>
        /// ログ出力のクローズ
        /// </summary>
        public void Close()
        {
            if (m_bOpen == true)
            {
                m_sw.Close();
            }
            m_bOpen = false;
        }


        /// <summary>
        /// ログを出力
        /// </summary>
        /// <param name="str">出力文字列</param>
        public void WriteLine(string str)
        {
            if (m_bOpen == false)
                return;
            try
            {
                // Write errors are swallowed, so logging never stops the caller.
                m_sw.WriteLine(str);
            }
            catch (Exception)
            {
            }
            return;
        }

        /// <summary>
        /// 改行なしでログを出力
        /// </summary>
        /// <param name="str">出力文字列</param>
        public void Write(string str)
        {
            if (m_bOpen == false)
                return;
            try
            {
                m_sw.Write(str);
            }
            catch (Exception)
            {
            }
            return;
        }
    }
}
