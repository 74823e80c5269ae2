/*
 * Appends log batches to a tab-separated trace file and, for entries that carry an exception, to a
 * separate multi-line error file, and rotates the trace file by size. Each Report call runs
 * entirely under one lock. It first lets CycleInCase move an oversized trace file to the backup
 * path, then formats the whole batch into two buffers, then opens, appends to and closes each file
 * once. Only one backup is kept, because rotating deletes the previous backup. File errors in both
 * rotation and writing are swallowed, so a failed write loses that batch without the caller being
 * told.
 */
using System;
using System.IO;
using System.Text;
using IXTERIX.Events;

namespace IXTERIX.Logs
{
    /// --------------------------------------------------------------------------------
    /// <summary>
    /// ログをファイルに出力するリスナ
    /// </summary>
    /// --------------------------------------------------------------------------------
    public class LogFileCyclicListener : IListener
    {
        /// <summary>
        /// Indexed by the numeric value of LogLevel; indexes 4 and 5 both print INFO, and a level
        /// value outside 0 to 6 throws IndexOutOfRangeException before anything is written.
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

        private string _crrFilePath;
        private string _backFilePath;
        private string _errorFilePath;
        /// <summary>
        /// Rotation threshold in bytes: 2 * 1024 * 1024 = 2,097,152 bytes, which CyclicSizeMB shows
        /// as 2.
        /// </summary>
        private long _maxLength = 2 * 1024 * 1024;
        /// <summary>
        /// Written after every trace field, including the last one on each line.
        /// </summary>
        private string _delimiter = "\t";
        private string _errorPrefix = "";
        /// <summary>
        /// Serialises Report calls on this instance so that rotation and appends from different
        /// threads do not interleave.
        /// </summary>
        private object _lock = new object();
        private Encoding _enc = Encoding.UTF8;

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// 新たにインスタンスを初期化
        /// </summary>
        /// <param name="currentFilePath">トレースファイルへの現在の絶対パス</param>
        /// <param name="backupFilePath">トレースファイルへのバックアップの絶対パス</param>
        /// <param name="errorFilePath">エラーファイルの絶対パス</param>
        /// --------------------------------------------------------------------------------
        public LogFileCyclicListener(string currentFilePath, string backupFilePath, string errorFilePath)
        {
            this._crrFilePath = currentFilePath;
            this._backFilePath = backupFilePath;
            this._errorFilePath = errorFilePath;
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
        /// ログファイルのサイズ上限 (MByte)
        /// </summary>
        /// --------------------------------------------------------------------------------
        public float CyclicSizeMB
        {
            // Converts bytes to MB using 1 MB = 1,048,576 bytes.
            get { return Convert.ToSingle(this._maxLength) / 1048576f; }
            set
            {
                // Zero or negative sizes are ignored and the previous limit stays; for example,
                // 0.5 sets 524,288 bytes.
                if (value > 0)
                {
                    this._maxLength = Convert.ToInt64(value * 1048576f);
                }
            }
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
                // A null value is ignored, so the prefix is never null when it is formatted.
                if (value != null)
                {
                    this._errorPrefix = value;
                }
            }
        }

        /// --------------------------------------------------------------------------------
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

                //  サイクリックした場合にファイル入れ替え
                this.CycleInCase();

                // Rotation happens before this batch is written, so the size test sees only
                // earlier batches and the file can grow past the limit by one batch.
                foreach (LogInfo logInfo in e.Logs)
                {
                    //  トレースログ書き出し;
                    traceBuilder.AppendFormat("{0:yyyy/MM/dd HH:mm:ss.fff}" + this._delimiter, logInfo.Date);
                    // A trace line holds the date, the level, the message and then key=value
                    // pairs, each followed by the delimiter; a warning with Data {id=3} gives the
                    // date, WARNING, the message and id=3, each followed by a tab.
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

                        // The number comes from the exception's own ID, not from LogInfo.ID.
                        // Positive IDs are zero-padded to four digits after the prefix, so prefix
                        // APP with ID 42 gives APP-0042, and zero or negative IDs give
                        // APP-Undefined; with the default empty prefix the number starts with a
                        // hyphen.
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
                        // A line of fifty hyphens separates error records.
                        errorBuilder.Append('-', 50);
                        errorBuilder.AppendLine();
                    }
                }

                //  ファイル出力処理
                try
                {
                    // A file is opened only when its buffer has text, so a batch without
                    // exceptions never touches the error file and an empty batch writes nothing.
                    if (traceBuilder.Length > 0)
                    {
                        // Append mode creates the file if it is missing, and disposing the writer
                        // at once releases the file between batches, which is why FlushRequest has
                        // nothing to do.
                        using (StreamWriter writer = new StreamWriter(this._crrFilePath, true, this._enc))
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

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// ファイルのサイクリック処理
        /// </summary>
        /// --------------------------------------------------------------------------------
        private void CycleInCase()
        {
            // 現在と旧トレースファイルのサイズチェック
            FileInfo fi = new FileInfo(this._crrFilePath);
            FileInfo bk = new FileInfo(this._backFilePath);

            //  ファイルをローテンション
            try
            {
                // Rotation needs an existing trace file strictly larger than the limit. The old
                // backup is deleted first because MoveTo throws when the destination exists, and
                // if the move fails anyway the exception is swallowed and writing continues to the
                // current file.
                if (fi.Exists && fi.Length > this._maxLength)
                {
                    if (bk.Exists)
                    {
                        bk.Delete();
                    }
                    fi.MoveTo(bk.FullName);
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
