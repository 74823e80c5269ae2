/*
 * Writes log batches to one trace file per calendar day and to a single multi-line error file, and
 * removes dated trace files older than a set number of days. Report runs under one lock. When the
 * local date differs from the date the current path was built for, it rebuilds the path from the
 * folder, the prefix, today's date in dateFormat and the suffix. If KeepDays is non-zero it also
 * starts DeleteExpiredFiles on the thread pool. Failures while writing or deleting are swallowed,
 * so lost batches and files left undeleted are not reported.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using IXTERIX.Events;

namespace IXTERIX.Logs
{
    /// --------------------------------------------------------------------------------
    /// <summary>
    /// 日付毎の別ログファイルへ出力し、古いログファイルは削除するログリスナ
    /// </summary>
    /// --------------------------------------------------------------------------------
    public class LogFileDailyListener : IListener
    {
        /// <summary>
        /// Indexed by the numeric LogLevel value; indexes 4 and 5 both print INFO.
        /// </summary>
        private static readonly string[] LEVEL_STRINGS = new string[] {
            "UNKNOWN",
            "CRITICAL",
            "ERROR",
            "WARNING",
            "INFO",
            "INFO",
            "DEBUG"
        };

        private string _delimiter = "\t";
        /// <summary>
        /// Zero, the default, turns off deletion of old files.
        /// </summary>
        private int _keepDays;
        private string _traceFileFolder;
        private string _traceFilePrefix;
        private string _dateFormat;
        private string _traceFileSuffix;
        /// <summary>
        /// Built on the first Report and again at each date change; null until then.
        /// </summary>
        private string _currentFilePath;
        private string _errorFilePath;
        private string _errorPrefix = "";
        /// <summary>
        /// Supplies the method name used in deletion notices: this type's full name followed by
        /// ".DeleteExpiredFiles".
        /// </summary>
        private TagList _tags;
        private object _lock = new object();
        /// <summary>
        /// MinValue never equals DateTime.Today, so the first Report always builds the file path.
        /// </summary>
        private DateTime _currentDate = DateTime.MinValue;
        private Encoding _enc = Encoding.UTF8;

        /// --------------------------------------------------------------------------------
        /// <summary> 
        /// コンストラクタ
        /// </summary>
        /// <param name="traceFileFolder"> トレースファイルのフォルダ </param>
        /// <param name="traceFilePrefix"> トレースファイルの先頭文字列 </param>
        /// <param name="dateFormat"> トレースファイルに付与する日時フォーマット </param>
        /// <param name="traceFileSuffix"> トレースファイルの末尾文字列 </param>
        /// <param name="errorFilePath"> エラーファイルのフルパス </param>
        /// --------------------------------------------------------------------------------
        public LogFileDailyListener(string traceFileFolder, string traceFilePrefix, string dateFormat, string traceFileSuffix, string errorFilePath)
        {
            this._traceFileFolder = traceFileFolder;
            this._traceFilePrefix = traceFilePrefix;
            this._dateFormat = dateFormat;
            this._traceFileSuffix = traceFileSuffix;
            this._errorFilePath = errorFilePath;

            this._tags = new TagList(this.GetType().FullName);
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// ログファイルの文字エンコーディング
        /// </summary>
        /// --------------------------------------------------------------------------------
        public Encoding Encoding
        {
            get { return this._enc; }
            set { this._enc = value; }
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// 区切り文字
        /// </summary>
        /// --------------------------------------------------------------------------------
        public string Delimiter
        {
            get { return this._delimiter; }
            set { this._delimiter = value; }
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// ログファイルの保存日数（日）
        /// 0の場合は削除しない
        /// </summary>
        /// --------------------------------------------------------------------------------
        public int KeepDays
        {
            get { return this._keepDays; }
            // Negative values are raised to 0, which turns cleanup off.
            set { this._keepDays = Math.Max(0, value); }
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// エラー文字列の先頭に付ける文字列
        /// </summary>
        /// --------------------------------------------------------------------------------
        public string ErrorPrefix
        {
            get { return this._errorPrefix; }
            set
            {
                if (value != null)
                {
                    this._errorPrefix = value;
                }
            }
        }

        /// <summary>
        /// ログを記録する
        /// </summary>
        /// <param name="sender">呼出し元オブジェクト</param>
        /// <param name="e">イベントハンドラ</param>
        /// --------------------------------------------------------------------------------
        public void Report(object sender, LogEventArgs e)
        {
            lock (_lock)
            {
                StringBuilder traceBuilder = new StringBuilder();
                StringBuilder errorBuilder = new StringBuilder();

                //  日付が変わったので新しいファイルに出力
                if (this._currentDate != DateTime.Today)
                {
                    this._currentDate = DateTime.Today;
                    // For example, folder logs, prefix trace_, format yyyyMMdd and suffix .log
                    // give a file in logs named trace_, then eight date digits, then .log.
                    this._currentFilePath = System.IO.Path.Combine(this._traceFileFolder, this._traceFilePrefix + _currentDate.ToString(this._dateFormat) + this._traceFileSuffix);

                    // Cleanup is started only here, so it runs on the first Report and at each
                    // date change, not for every batch; the task runs outside the lock, so Report
                    // does not wait for the folder scan.
                    if (this._keepDays != 0)
                    {
                        //  保管期限切れのログファイル削除処理は別スレッドで
                        Task.Run(() => DeleteExpiredFiles(this._traceFileFolder, this._traceFilePrefix, this._dateFormat, this._traceFileSuffix, this._currentDate, this._keepDays));
                    }
                }

                // Trace lines and error records use the same layout as the size-rotating listener:
                // delimited trace fields, and error numbers written as prefix-#### for positive
                // exception IDs or prefix-Undefined otherwise.
                foreach (LogInfo logInfo in e.Logs)
                {
                    //  トレースログ書き出し;
                    traceBuilder.AppendFormat("{0:yyyy/MM/dd HH:mm:ss.fff}" + this._delimiter, logInfo.Date);
                    traceBuilder.AppendFormat("{0}" + this._delimiter, LEVEL_STRINGS[(int)logInfo.Level]);
                    traceBuilder.AppendFormat("{0}" + this._delimiter, logInfo.Message);

                    if (logInfo.Data != null)
                    {
                        foreach (string key in logInfo.Data.Keys)
                        {
                            traceBuilder.AppendFormat("{0}={1}" + this._delimiter, key, logInfo.Data[key]);
                        }
                    }
                    traceBuilder.AppendLine();

                    //  エラーログ書き出し
                    if (logInfo.IsException)
                    {
                        errorBuilder.AppendFormat("Date: {0:yyyy/MM/dd HH:mm:ss.fff}\r\n", logInfo.Date);
                        errorBuilder.AppendFormat("Level: {0}\r\n", LEVEL_STRINGS[(int)logInfo.Level]);

                        if (logInfo.Ex.ID > 0)
                        {
                            errorBuilder.AppendFormat("Error Number: {0}-{1:0000}\r\n", this._errorPrefix, logInfo.Ex.ID);
                        }
                        else
                        {
                            errorBuilder.AppendFormat("Error Number: {0}-Undefined\r\n", this._errorPrefix);
                        }

                        errorBuilder.AppendFormat("Method Name: {0}\r\n", logInfo.MethodName);
                        errorBuilder.AppendFormat("Message: {0}\r\n", logInfo.Message);

                        if (logInfo.Ex.Data != null)
                        {
                            foreach (string key in logInfo.Ex.Data.Keys)
                            {
                                errorBuilder.AppendFormat("Data({0}): {1}\r\n", key, logInfo.Ex.Data[key]);
                            }
                        }

                        errorBuilder.AppendFormat("Detail: \r\n{0}", logInfo.Ex.ToString());
                        errorBuilder.Append('-', 50);
                        errorBuilder.AppendLine();
                    }
                }

                //  ファイル出力処理
                try
                {
                    // Which file is used depends on the date when Report runs, not on each entry's
                    // own Date.
                    if (traceBuilder.Length > 0)
                    {
                        using (StreamWriter writer = new StreamWriter(this._currentFilePath, true, this._enc))
                        {
                            writer.Write(traceBuilder.ToString());
                        }
                    }
                    if (errorBuilder.Length > 0)
                    {
                        using (StreamWriter writer = new StreamWriter(this._errorFilePath, true, this._enc))
                        {
                            writer.Write(errorBuilder.ToString());
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread started by Report. It scans fileFolder for names matching
        /// prefix*suffix, takes the date text between prefix and suffix, and deletes files whose
        /// date is more than keepDays before today; names whose middle part does not parse with
        /// dateFormat are left alone.
        /// </summary>
        private void DeleteExpiredFiles(string fileFolder, string filePrefix, string dateFormat, string fileSuffix, DateTime today, int keepDays)
        {
            string methodName = this._tags["DeleteExpiredFiles"];

            try
            {
                // Prefix and suffix are regex-escaped so characters such as dots match literally;
                // the lazy group captures the date text, and $ ties the suffix to the end of the
                // name.
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(string.Format("{0}(.+?){1}$", System.Text.RegularExpressions.Regex.Escape(filePrefix), System.Text.RegularExpressions.Regex.Escape(fileSuffix)));

                // GetFiles returns paths that include the folder, so the regex is matched against
                // the whole path.
                foreach (string path in Directory.GetFiles(fileFolder, filePrefix + "*" + fileSuffix))
                {
                    System.Text.RegularExpressions.Match match = regex.Match(path);

                    if (match.Success)
                    {
                        DateTime dt;

                        // Parsing uses the invariant culture and the exact format, so a name such
                        // as trace_backup.log fails to parse and is skipped rather than deleted.
                        if (DateTime.TryParseExact(match.Groups[1].Value, dateFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dt))
                        {
                            // With date-only formats both values are midnights, so with keepDays 7
                            // a file dated eight days back is deleted and one dated seven days
                            // back is kept.
                            if (today.Subtract(dt).TotalDays > keepDays)
                            {
                                try
                                {
                                    // A failure on one file is swallowed, and the loop moves on to
                                    // the next file.
                                    File.Delete(path);

                                    // The notice goes through the static Log class, so it is
                                    // dropped when no dispatcher is linked.
                                    Log.WriteEntry(methodName, string.Format("保管期限の過ぎたログファイル「{0}」を削除しました。", System.IO.Path.GetFileName(path)));
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// すべての保留中のデータを現在のメディアにフラッシュ要求
        /// </summary>
        /// <param name="sender">呼出し元オブジェクト</param>
        /// <param name="e">イベントハンドラ</param>
        /// --------------------------------------------------------------------------------
        public void FlushRequest(object sender, EventArgs e)
        {
            /* 何も無し */
        }
    }
}
