/*
 * Checks the timestamps of PDF signatures over a list of files and writes one result CSV. The list
 * comes from the CSV named in m_strCSVFile or, when that is empty, from a recursive scan of
 * m_listFolders. ExecuteVerify then opens each file with the m_pSky control and writes one row per
 * signature through Verify, and CompleteVerify relabels Button_Verify. All work runs on the UI
 * thread, and DoEvents pumps the dispatcher between steps so that Button_Click can set m_bCancel
 * mid-run. m_bOK, m_iFile and the file counters are state shared by these methods.
 */
using Microsoft.VisualBasic.FileIO;
using SkyViewCOMLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Interop;
using System.Windows.Threading;

namespace TSVerification
{
    /// <summary>
    /// VerificationWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class VerificationWindow : Window
    {

        #region definition
        // CSVの文字列抽出に使用するstring文字列
        private const string CSV_TOKEN = ",";
        #endregion
        #region Version Info

        #endregion

        #region Static Field

        // 日本標準時を表す TimeZoneInfo
        private static readonly TimeZoneInfo TIMEZONE_JST = TimeZoneInfo.FindSystemTimeZoneById("Tokyo Standard Time");
        #endregion

        #region Variables

        //エラー文字列
        public const string c_strErrorFindFolder = "検証対象となるファイルが無いか、検証対象のフォルダー内にアクセスできないフォルダーがあります。";
        /// <summary>
        /// Shown when Directory.GetFiles fails for a folder; c_strErrorFindFolder covers a failing
        /// subfolder listing and an empty result.
        /// </summary>
        public const string c_strErrorFindFile = "検証対象のフォルダー内にアクセスできないファイルがあります。";

        // 検証中かどうか
        private bool m_bVerify;
        // VerifyPDF()実行中にキャンセル処理が実行されたかどうか
        private bool m_bCancel;
        // 検証実行中のファイル番号
        private int m_iFile;
        //エラー検出
        private bool m_bOK;
        /// <summary>
        /// Root folders for the scan in GetPDFFiles(); each is walked recursively and the lists are
        /// joined in this order. Not read when m_strCSVFile is set.
        /// </summary>
        public List<String> m_listFolders=new List<string>();
        //見つけたファイル数
        private int m_iFileFind;
        //検証するPDFファイル数
        private int m_iFileCount;

        //処理にかかった時間
        private int m_iTickCount;

        //検証結果のCSVファイル名
        private string m_strCSVFileName;
        //検証結果のCSVファイルを置くフォルダ
        public string m_strCSVFolder;
        //読み込んだCSVファイルのファイル名
        public string m_strCSVFile="";
        //すべてのPDFファイル名
        public string[] m_strFiles;
        //最大PDFファイル数
        public int m_iMaxNumberVerificationFiles = 36000;

        //プロセス終了時を除いて、絶対変更しないこと
        public SkyViewControl m_pSky;

        //デバッグログ
        public DebugLog m_dl = new DebugLog();
        #endregion

        #region Constructors

        /// <summary>
        /// コンストラクター
        /// </summary>
        public VerificationWindow()
        {
            InitializeComponent();
        }

        #endregion

        #region Event Handlers

        static readonly int WM_SYSKEYDOWN = 0x0104;
        static readonly int VK_F4 = 0x0073;
        /// <summary>
        /// Marks Alt+F4 (a system key-down for F4) as handled, so WPF does not close the window
        /// from it; every other message is left unhandled.
        /// </summary>
        static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SYSKEYDOWN && wParam.ToInt32() == VK_F4)
            {
                handled = true;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Style index and the system-menu bit; clearing the bit removes the title bar's close
        /// button.
        /// </summary>
        private int GWL_STYLE = -16;
        private int WS_SYSMENU = 0x80000;

        [DllImport("user32")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwLong);


        /// <summary>
        /// ロード
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs in Loaded because the window handle exists by then; removing the close button
            // and, through the hook, Alt+F4 routes closing through Button_Click, which cancels
            // instead while a run is active.
            var hwnd = new WindowInteropHelper(this).Handle;
            int style = GetWindowLong(hwnd, GWL_STYLE);
            style = style & ~WS_SYSMENU;
            SetWindowLong(hwnd, GWL_STYLE, style);
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
        }

        /// <summary>
        /// アンロード
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
        }


        #endregion

        #region Methods

        /// <summary>
        /// PDFのファイルを取得（CSVファイルから取得）
        /// </summary>
        private void GetPDFFiles(string strCSVFile)
        {
            // Rows are ignored until one whose second field is "ファイルパス"; that row is the header,
            // and every later row with at least two fields adds its second field as a file path.
            bool bStart = false;
            TextBlock_Status.Text = "pdfファイルを検出中";
            DoEvents(); //表示更新
            List<string> listFiles = new List<string>();
            // TextFieldParser honours quoted fields, so a quoted path containing commas stays one
            // field.
            using (TextFieldParser tfp = new TextFieldParser(strCSVFile))
            {
                tfp.Delimiters=new string[] {","};
                while(!tfp.EndOfData)
                {
                    string[] fields = tfp.ReadFields();
                    if (fields.Length > 1)
                    {
                        if (bStart == true)
                        {
                            listFiles.Add(fields[1]);
                        }
                        else
                        {
                            if (fields[1]=="ファイルパス")
                            {
                                bStart = true;
                            }
                        }
                    }
                }
            }
            // This path applies no extension filter or file-count limit and leaves m_bOK
            // unchanged; with no header row the list is empty and ExecuteVerify reports no files.
            m_strFiles=listFiles.ToArray();
            return;
        }

        //フォルダを渡すと、配下のすべての.pdfファイルのリストを返す
        private List<string> GetAllFiles(string DirPath)
        {
            // Collects this folder's PDFs, then recurses into subfolders; a failure or the file
            // limit sets m_bOK false and returns what was gathered so far, and every later call
            // returns an empty list at once.
            List<string> lstStr = new List<string>();

            //キャンセルやエラーが起こったらすぐ中止
            if (m_bCancel == true || m_bOK == false)
            {
                return lstStr;
            }

            //ファイル直下検索
            try
            {
                foreach (string work in Directory.GetFiles(DirPath))
                {
                    // m_iFileFind counts every file seen and m_iFileCount only PDFs; the status
                    // refreshes every 100 files, e.g. after 300 files with 12 PDFs it reads
                    // (12/300).
                    m_iFileFind++;
                    if ((m_iFileFind % 100) == 0)
                    {
                        TextBlock_Status.Text = "pdfファイルを検出中(" + m_iFileCount.ToString() + "/" + m_iFileFind.ToString() + ")";
                        DoEvents();//表示更新
                    }
                    // Case-insensitive comparison, so .PDF and .Pdf also match.
                    if (string.Compare(".pdf", Path.GetExtension(work), true) == 0)
                    {
                        m_iFileCount++;
                        // m_iFileCount spans all folders, so with the limit at 36000 the 36001st
                        // PDF anywhere stops the scan.
                        if (m_iFileCount > m_iMaxNumberVerificationFiles)
                        {
                            m_dl.WriteLine("There are too many pdf files.");
                            string str = string.Format("{0:#,0}", m_iMaxNumberVerificationFiles);
                            TextBlock_Status.Text = "対象ファイル数を" + str + "ファイル以下にしてください。";
                            m_bOK = false;
                            return lstStr;
                        }
                        lstStr.Add(work);
                    }
                }
            }
            catch (Exception ex)
            {
                // An unreadable folder ends the whole scan, not just this folder, because m_bOK
                // stays false for every later call.
                m_dl.WriteLine(ex.ToString());
                TextBlock_Status.Text = c_strErrorFindFile;
                m_bOK = false;
                return lstStr;
            }

            //フォルダ直下検索
            try
            {
                //再帰的にサブフォルダ単位の配列要素取得
                foreach (string dir in Directory.GetDirectories(DirPath))
                {
                    //ReparsePointの場合実行しない
                    if ((File.GetAttributes(dir) & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint)
                    {
                        // Subfolders that are reparse points, such as junctions or symbolic links,
                        // are logged and skipped, so the walk does not follow links, which could
                        // lead back into an ancestor folder.
                        GetAllFiles(dir).ForEach(str => lstStr.Add(str));
                    }
                    else
                    {
                        m_dl.WriteLine("ReparsePoint:" + dir);
                    }
                }
            }
            catch (Exception ex)
            {
                m_dl.WriteLine(ex.ToString());
                TextBlock_Status.Text = c_strErrorFindFolder;
                m_bOK = false;
                return lstStr;
            }

            return lstStr;
        }

        /// <summary>
        /// PDFのファイルを取得
        /// </summary>
        private void GetPDFFiles()
        {
            // m_bOK must be true before scanning, since GetAllFiles returns an empty list at once
            // while it is false.
            m_bOK = true;
            m_iFileCount = 0;
            m_dl.WriteLine("GetPDFFiles()");
            List<string> list = new List<string>();
            foreach (string folder in m_listFolders)
            {
                list.AddRange(GetAllFiles(folder));
                m_dl.WriteLine(folder);
            }
            // Whatever was collected is kept even after a cancel or error; ExecuteVerify checks
            // m_bOK and m_bCancel and stops before verifying.
            m_strFiles = list.ToArray();

            if (m_bCancel)
            {
                m_dl.WriteLine("Canceled it.");
                TextBlock_Status.Text = "処理を中止しました。";
            }
            return;
        }

        /// <summary>
        /// 検証処理の実行
        /// </summary>
        private void ExecuteVerify()
        {
            // The window stays above others during the run and is released just before Explorer
            // opens the output folder.
            this.Topmost = true;
            // Start of the run in milliseconds; the elapsed time is later shown in whole seconds,
            // e.g. 125400 ms as 125.
            m_iTickCount=Environment.TickCount;

            //検証中とする
            m_bVerify = true;

            // A non-empty m_strCSVFile selects the CSV list; otherwise m_listFolders is scanned,
            // and a failed or cancelled scan ends the run here.
            if (m_strCSVFile != "")
            {
                //ファイル一覧取得
                GetPDFFiles(m_strCSVFile);

            }
            else
            {
                //ファイル一覧取得
                GetPDFFiles();
                if (m_bOK == false || m_bCancel)
                    return;
            }


            //存在するファイル数
            m_iFileCount = m_strFiles.Count();
            // An empty list reports c_strErrorFindFolder and returns; Button_ExecuteVerify_Click
            // still runs CompleteVerify afterwards.
            if (m_iFileCount == 0)
            {
                m_dl.WriteLine("There is no pdf file.");
                TextBlock_Status.Text = c_strErrorFindFolder;
                return;
            }

            //現在の日時を取得し、出力CSVのファイル名を作成
            DateTime dtnow = DateTime.Now;
            // The name carries the start time to the second, so separate runs get separate files
            // unless they start within the same second, when append false overwrites the earlier
            // file.
            m_strCSVFileName = m_strCSVFolder + "\\タイムスタンプ検証結果_" + dtnow.ToString("yyyyMMdd_HHmmss") + ".csv";

            try
            {
                using (StreamWriter sw = new StreamWriter(m_strCSVFileName, false, UTF8Encoding.GetEncoding("utf-8")))
                {
                    m_dl.WriteLine("Output:" + m_strCSVFileName);
                    //タイトル行の記録
                    sw.WriteLine("ファイル名,フォルダーパス,タイムスタンプ付与日時,検証時刻（PC時刻）,タイムスタンプ有効期限,検証結果");

                    // The header defines six columns; rows from Verify give the quoted file name
                    // and folder, sign time, verify time, expiry date and result in that order.
                    bool bCanceled = false;
                    //ファイルのあるだけ実行
                    do
                    {
                        // Cancel is checked before each file, so the file in progress always
                        // finishes and rows already written stay in the CSV.
                        string strFile;
                        //キャンセル処理
                        if (m_bCancel)
                        {
                            m_dl.WriteLine("Canceled it.");
                            TextBlock_Status.Text = "中止時点までの結果を出力しました。";
                            bCanceled = true;
                            break;
                        }
                        // m_iFile indexes m_strFiles and counts files done; the zero-file case has
                        // already returned, so the first pass of the do-while has an entry to
                        // read.
                        strFile=m_strFiles[m_iFile];
                        m_dl.WriteLine((m_iFile + 1).ToString()+"/"+m_iFileCount.ToString());
                        Verify(strFile, sw);
                        m_iFile++;
                        TextBlock_Status.Text = "検証中(" + m_iFile.ToString() + "/" + m_iFileCount.ToString() + ")\n" + strFile;
                        // Integer percentage, e.g. 7 of 30 files gives 700 / 30 = 23.
                        ProgressBar_Verify.Value = m_iFile * 100 / m_iFileCount;
                        // Pumps the dispatcher so the status repaints and a click on the close
                        // button can set m_bCancel before the next file.
                        DoEvents(); //表示更新
                    } while (m_iFile < m_iFileCount);

                    if (!bCanceled)
                    {
                        m_dl.WriteLine("Completed.");
                        TextBlock_Status.Text = "完了しました。";
                    }
                    if (m_iTickCount != 0)
                    {
                        // Integer division by 1000, so 999 ms shows as 0 seconds.
                        int tick = Environment.TickCount - m_iTickCount;
                        m_dl.WriteLine("Execution time:" + (tick / 1000).ToString() + "(s)");
                        TextBlock_Status.Text += "\n実行時間:" + (tick/1000).ToString() + "秒\n出力先:"+ m_strCSVFileName;
                    }
                    this.Topmost = false;
                    // Quoting the folder keeps a path with spaces as one argument to explorer.exe.
                    Process.Start("explorer.exe", '"'+ m_strCSVFolder+'"');
                }
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException ||
                                        ex is ArgumentException ||
                                        ex is ArgumentNullException ||
                                        ex is DirectoryNotFoundException ||
                                        ex is PathTooLongException ||
                                        ex is IOException ||
                                        ex is System.Security.SecurityException ||
                                        ex is ObjectDisposedException)
            {
                // These exception types cover failures such as creating the result file in
                // m_strCSVFolder; any other type falls through to the generic message below.
                m_dl.WriteLine("CSV:" + m_strCSVFileName);
                m_dl.WriteLine(ex.ToString());
                TextBlock_Status.Text = ("出力先フォルダーにアクセスできませんでした。");
            }
            catch (Exception ex)
            {
                m_dl.WriteLine("CSV:" + m_strCSVFileName);
                m_dl.WriteLine(ex.ToString());
                TextBlock_Status.Text = ("予期せぬエラーが発生しました。");
            }
        }

        /// <summary>
        /// 検証処理の終了
        /// </summary>
        private void CompleteVerify()
        {
            // Clearing m_bVerify switches Button_Click from cancelling the run to closing the
            // window.
            m_bVerify = false;
            Button_Verify.Content = "閉じる";
        }

        /// <summary>
        /// タイムスタンプの有効期限を取得
        /// </summary>
        private string AddExpiryDate(ref SPSignatureVerifyStatus status)
        {
            // Returns an empty string when there is no timestamp or no TSA certificate; otherwise
            // it returns the certificate's NotAfter as JST text.
            string date = "";

            //タイムスタンプを持っているかの確認
            if (status.TimestampInfo != null)
            {
                //Timestamp Certificateがnullではない場合
                if (status.TimestampInfo.tsacert != null)
                {
                    // tsacert holds the encoded certificate bytes; NotAfter is in local time, so
                    // the conversion shifts it by the offset, e.g. 15:00 on a PC set to UTC
                    // becomes 00:00 of the next day.
                    X509Certificate2 cert =
                    new X509Certificate2((byte[])status.TimestampInfo.tsacert);
                    m_dl.WriteLine("expiration date:" + cert.NotAfter.ToString());
                    //有効期限の日付を日本標準時の時刻に変換する
                    date = TimeZoneInfo.ConvertTime(cert.NotAfter, TIMEZONE_JST).ToString("yyyy/MM/dd HH:mm:ss");
                }
            }
            return date;
        }

        /// <summary>
        /// PDFの検証を行う
        /// <param>strFile:ファイル名<param>
        /// <param>sw:CSV出力用StreamWriter<param>
        /// </summary>
        private bool Verify(string strFile, StreamWriter sw)
        {
            // True only when the file opened and all its signatures were processed without an
            // exception.
            bool bOK = false;
            int iRet = (int)SVErrCode.SVERR_NOERROR;
            string strFilename = "";
            string strFolder = "";
            string strName = "";
            string strNotTarget;
            try
            {
                strFilename = System.IO.Path.GetFileName(strFile);
                strFolder = System.IO.Path.GetDirectoryName(strFile);
                // strName holds the first two quoted columns plus a trailing comma, e.g.
                // C:\a\b.pdf gives "b.pdf","C:\a", ready for four more columns.
                strName = '"' + strFilename + "\",\"" + strFolder + "\",";
            }
            catch (Exception e) when ((e is ArgumentException) || (e is PathTooLongException))
            {
                m_dl.WriteLine("Exception:\"" + strFilename + "\"");
                m_dl.WriteLine(e.Message);

                if(strName!="")
                {
                    sw.WriteLine(strName+",エラー発生 または ファイルを開くことができません");
                    return false;
                }

                // ファイルがない
                strFilename = "";
                strFolder = "";
                // Path parsing failed, so the path is split by hand at backslashes: all parts but
                // the last form the folder and the last is the file name, e.g. C:\a\b|.pdf gives
                // folder C:\a and file b|.pdf.
                string[] strWork = strFile.Split('\\');
                if(strWork.Length > 0)
                {
                    for (int i = 0; i < strWork.Length - 1 ; i++)
                    {
                        if(i>0)
                        {
                            strFolder+="\\";
                        }
                        strFolder+=strWork[i];
                    }
                    strFilename=strWork[strWork.Length-1];
                }
                else
                {
                    strFilename=strWork[0];
                }

                strName = '"' + strFilename + "\",\"" + strFolder + "\",";
                // strName plus three commas and the text fill the six header columns, with the
                // three time columns empty.
                sw.WriteLine(strName + ",,,エラー発生 または ファイルを開くことができません");
                return false;
            }

            // Row for files or signatures without a mapped timestamp result, with empty time
            // columns and 対象外 as the result.
            strNotTarget = strName + ",,,対象外";
            try
            {

                m_dl.Write("Open(\"" + strFile + "\")");
                // A nonzero result writes the not-applicable row and returns without calling
                // Close.
                iRet = m_pSky.Open(strFile, "", 0);
                m_dl.WriteLine("=" + iRet.ToString());
                if (iRet != 0)
                {
                    sw.WriteLine(strNotTarget);
                    return false;
                }

                //署名の検証を行う
                int iSigCount = 0;
                m_dl.Write("GetSigCount()");
                iRet = m_pSky.GetSigCount(out iSigCount);
                m_dl.WriteLine("=" + iRet.ToString()+",Count="+iSigCount.ToString());
                // Only the count decides: a file with no signatures is reported as not applicable
                // after Close, whatever GetSigCount returned.
                if (iSigCount == 0)
                {
                    sw.WriteLine(strNotTarget);
                    m_pSky.Close();
                    return false;
                }

                // Each signature yields exactly one row unless an exception intervenes, so a file
                // with three signatures gives three rows.
                for (int i = 0; i < iSigCount; i++)
                {
                    // A new preference and status object is created for each signature; the
                    // preference sets VerifyTimeFlag to the vts enum's system-time value, and the
                    // status object is replaced by the one GetSigStatusEx returns.
                    SPSignatureVerifyPreference prefer = (SPSignatureVerifyPreference)(Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("4624F28C-6144-4D94-A3A8-4431E116383C"))));
                    prefer.VerifyTimeFlag = (short)(vts.VTS_SYSTEM_TIME);
                    SPSignatureVerifyStatus status = (SPSignatureVerifyStatus)(Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("BBFB3369-D67A-48EC-A8B6-85E605E3C109"))));
                    m_dl.Write("GetSigStatusEx(" + i.ToString() + ")");
                    iRet = m_pSky.GetSigStatusEx(i, prefer, out status);
                    m_dl.WriteLine("=" + iRet.ToString());

                    if (iRet == 0)
                    {
                        int sigStatus = status.status;
                        //Timestampのタイムゾーンを読み込む
                        IFormatProvider fp = System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat;
                        DateTimeOffset dtValue;
                        string strVerifyTime = "";
                        // Times arrive with an offset, e.g. 10:00:00+00:00 becomes 19:00:00 in
                        // JST; a string that does not match the format leaves the column empty.
                        if (DateTimeOffset.TryParseExact(status.VerifyTime, "yyyy/MM/dd HH:mm:sszzz", fp, System.Globalization.DateTimeStyles.AssumeLocal, out dtValue))
                        {
                            strVerifyTime = TimeZoneInfo.ConvertTime(dtValue, TIMEZONE_JST).ToString("yyyy/MM/dd HH:mm:ss");
                        }
                        string strSignTime = "";
                        if (DateTimeOffset.TryParseExact(status.SignTime, "yyyy/MM/dd HH:mm:sszzz", fp, System.Globalization.DateTimeStyles.AssumeLocal, out dtValue))
                        {
                            strSignTime = TimeZoneInfo.ConvertTime(dtValue, TIMEZONE_JST).ToString("yyyy/MM/dd HH:mm:ss");
                        }


                        m_dl.WriteLine("status.status=" + sigStatus.ToString() + "\nVerifyTime:" + status.VerifyTimeStatus.ToString() + ":" + status.VerifyTime + "\nSignTime:" + status.SignTimeStatus.ToString() + ":" + status.SignTime);
                        string strExpiryDate = "";
                        // Only signatures whose status is SVS_VALID get a result from the
                        // timestamp table; any other signature status yields the not-applicable
                        // row.
                        if (sigStatus == (int)svsStatus.SVS_VALID)
                        {
                            // strResults and iTimestampStatuses are parallel arrays. Entry j of
                            // strResults is the label written for timestamp status
                            // iTimestampStatuses[j], so both must keep the same length and order.
                            string[] strResults = { "無効または不明", "有効", "無効または不明", "無効または不明", "無効または不明", "無効または不明", "無効または不明", "編集", "無効または不明", "編集", "無効または不明", "無効または不明", "無効または不明", };
                            Int16[] iTimestampStatuses = {
                                    (int)svTimestampStatus.SVTS_UNKNOWN,
                                    (int)svTimestampStatus.SVTS_VALID,
                                    (int)svTimestampStatus.SVTS_NOTTAMPERED,
                                    (int)svTimestampStatus.SVTS_NETWORK_ERROR,
                                    (int)svTimestampStatus.SVTS_TIMEOUT,
                                    (int)svTimestampStatus.SVTS_TIMEOUTCHAIN,
                                    (int)svTimestampStatus.SVTS_UNTRUSTEDCERTICATION,
                                    (int)svTimestampStatus.SVTS_NOTATSERVER,
                                    (int)svTimestampStatus.SVTS_INVALIDSIGNATURE,
                                    (int)svTimestampStatus.SVTS_WRONGHASHVALUE,
                                    (int)svTimestampStatus.SVTS_BROKENTIMESTAMP,
                                    (int)svTimestampStatus.SVTS_UNACCEPTABLE_POLICY,
                                    (int)svTimestampStatus.SVTS_POLICY_SIGNATURE_INVALID
                                };
                            if (status.TimestampInfo != null)
                            {

                                m_dl.WriteLine("status.TimestampInfo.status=" + status.TimestampInfo.status.ToString());
                                strExpiryDate = AddExpiryDate(ref status);
                                int j;
                                for (j = 0; j < iTimestampStatuses.Length; j++)
                                {
                                    // The first matching index picks the label, e.g. SVTS_VALID at
                                    // index 1 gives 有効, and SVTS_NOTATSERVER or
                                    // SVTS_WRONGHASHVALUE give 編集.
                                    if (status.TimestampInfo.status == iTimestampStatuses[j])
                                    {
                                        // Sign time, verify time and expiry date follow strName,
                                        // completing the six columns.
                                        sw.WriteLine(strName + strSignTime + "," + strVerifyTime + "," + strExpiryDate + "," + strResults[j]);
                                        break;
                                    }
                                }
                                // A timestamp status not listed in iTimestampStatuses is reported as
                                // "対象外".
                                if (j >= iTimestampStatuses.Length)
                                {
                                    sw.WriteLine(strNotTarget);
                                }
                            }
                            else
                            {
                                m_dl.WriteLine("status.TimestampInfo=null");
                                sw.WriteLine(strNotTarget);

                            }
                        }
                        else
                        {
                            if (status.TimestampInfo != null)
                            {
                                m_dl.WriteLine("status.TimestampInfo.status=" + status.TimestampInfo.status.ToString());
                                strExpiryDate = AddExpiryDate(ref status);
                            }
                            sw.WriteLine(strNotTarget);
                        }
                    }
                    else
                    {
                        sw.WriteLine(strNotTarget);

                    }
                }

                // Close runs once all signatures are written, and only then is the result true.
                m_pSky.Close();
                bOK = true;
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                m_dl.WriteLine("\nCOMException:[0x" + exc.ErrorCode.ToString("X") + "]" + exc.Message);
                // Error codes from the m_pSky control are compared with three open-failure codes;
                // the row written has empty time columns and the error-or-cannot-open text.
                uint[] iOpenError = { (uint)SVErrCode.SVERR_TARGET_OPEN_ERR,
                                      (uint)SVErrCode.SVERR_RESET,
                                      (uint)SVErrCode.SVERR_DOC_OPEN_ERR} ;

                bool bFind=false;
                foreach (uint iError in iOpenError)
                {
                    if (exc.ErrorCode == (int)iError)
                    {
                        bFind = true;
                        break;
                    }
                }
                if (bFind == true)
                {
                    sw.WriteLine(strName + ",,,エラー発生 または ファイルを開くことができません");
                }
                else
                {
                    sw.WriteLine(strName + ",,,エラー発生 または ファイルを開くことができません");
                }
            }
            catch (Exception exc)
            {
                // Any other exception also writes the error row and returns false, so the run
                // continues with the next file.
                m_dl.WriteLine("\nException:" + exc.Message);
                sw.WriteLine(strName + ",,,エラー発生 または ファイルを開くことができません");
            }
            return bOK;

        }

        /// <summary>
        /// 閉じるボタン押下
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The run executes on the UI thread, so this click is handled only inside DoEvents;
            // setting m_bCancel stops the scan or the file loop at its next check.
            if (m_bVerify)
            {
                //検証中の場合はキャンセル
                m_bCancel = true;
            }
            else
            {
                //検証処理外の場合は画面を閉じる
                this.Close();
            }
        }

        /// <summary>
        /// Starts verification once the window is first drawn, through the button's own Click
        /// handler.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            //画面描画後に行う処理

            //検証ボタンの実行
            Button_ExecuteVerify.PerformClick();

        }

        /// <summary>
        /// 検証ボタン押下
        /// </summary>
        private void Button_ExecuteVerify_Click(object sender, RoutedEventArgs e)
        {
            // CompleteVerify follows whenever ExecuteVerify returns, whether it completed, was
            // cancelled or stopped on an error message.
            ExecuteVerify();
            //画面キャプションを変更
            CompleteVerify();
        }

        //画面更新
        private void DoEvents()
        {
            // Pushes a nested dispatcher frame and queues ExitFrames at Background priority, so
            // the frame ends only after pending higher-priority work such as rendering and input
            // has run; handlers such as Button_Click can run inside this call.
            var frame = new DispatcherFrame();
            var exitFrameCallback = new DispatcherOperationCallback(ExitFrames);
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, exitFrameCallback, frame);
            Dispatcher.PushFrame(frame);
        }
        private object ExitFrames(object obj)
        {
            ((DispatcherFrame)obj).Continue = false;
            return null;
        }

        #endregion
    }
}
