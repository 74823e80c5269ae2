/*
 * Static helpers used across the program: date parsing, text and byte file reading, string
 * joining, hashing, directory deletion and sizing, exception-to-method-name lookup, and conversion
 * of config XML elements. TryParseToDateTime is the core of the date helpers, and the three Parse
 * wrappers differ only in how they treat empty input. The ReadAll helpers without an encoding rely
 * on ReadAllBytes plus TextEncoding.GetEncoding and return an empty result on error. The overloads
 * that take an encoding let exceptions through. The only state is a set of readonly format and
 * separator arrays, so no call order is required.
 */
using System;
using System.Management;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using IXTERIX.Exceptions;
using IXTERIX.Logs;
using System.Windows;
using IXTERIX.Util;
using System.Media;
using System.Windows.Controls;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Web;
using System.Web.Security;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace IXTERIX.Common
{
    /// <summary>
    /// 各種共通処理
    /// </summary>
    public abstract class SharedFunction
    {
        /// <summary>
        /// The constructor does nothing, and every member shown is static, so callers use the class
        /// name and never need an instance.
        /// </summary>
        protected SharedFunction()
        {
        }
        #region 日付
        /// <summary>
        /// These are tried only for strings that contain "T" but do not start with it. One pattern
        /// has three fraction digits and an offset, the other has whole seconds and an offset. Any
        /// other fraction length misses both and falls through to the general parse.
        /// </summary>
        private static readonly string[] DATETIME_FROMATS_ISO8602 = new[] {
            "yyyy-MM-dd\\THH:mm:ss.fffzzz", 
            "yyyy-MM-dd\\THH:mm:sszzz"
        };
        /// <summary>
        /// These are used when the string has ":" and no "T". TryParseExact accepts a match on any
        /// entry, so the order does not matter. The single-digit month and day forms need no
        /// leading zeros.
        /// </summary>
        private static readonly string[] DATETIME_FROMATS = {
            "yyyy/MM/dd HH:mm:ss.fff", 
            "yyyy/MM/dd HH:mm:ss.f", 
            "yyyy/MM/dd HH:mm:ss", 
            "yy/MM/dd HH:mm:ss", 
            "yyyy/M/d H:mm:ss", 
            "yy/M/d H:mm:ss"
        };
        /// <summary>
        /// These are used only when the string has neither "T" nor ":" but does contain "-".
        /// </summary>
        private static readonly string[] DATE_FROMATS_DB = new[] {
            "yyyy-MM-dd",
            "yy-MM-dd"
        };
        /// <summary>
        /// These are used only when no earlier separator matched and the string contains "/". A
        /// single-digit month such as "yyyy/M/dd" matches neither entry and is handled only by the
        /// fallback parse below.
        /// </summary>
        private static readonly string[] DATE_FROMATS = new[] {
            "yyyy/MM/dd",
            "yy/MM/dd"
        };

        /// <summary>
        /// <para>文字列を日付時刻に変換を試みます。</para>
        /// <para>日付時刻の文字列ではない場合は Parse メソッドの汎用的な変換も試みます。</para>
        /// </summary>
        /// <param name="s">変換する文字列</param>
        /// <param name="result">変換結果</param>
        /// <returns>変換成功の場合は True、失敗の場合は False</returns>
        public static bool TryParseToDateTime(string s, out DateTime result)
        {
            bool success = false;
            // Callers read DateTime.MinValue in result whenever false is returned for null or
            // empty input.
            result = DateTime.MinValue;

            try
            {
                if (String.IsNullOrEmpty(s))
                    return false;

                // The branch order matters. A leading "T" is checked first, then any "T", then
                // ":". That order sends a string carrying both a date and a time, such as an ISO
                // value, to the ISO formats and not to DATETIME_FROMATS.
                if (s.StartsWith("T"))
                {
                    //日本語表記
                    success = DateTime.TryParse(s,
                                                CultureInfo.GetCultureInfo("ja-JP"),
                                                DateTimeStyles.None,
                                                out result);
                }
                else if (s.Contains("T"))
                {
                    //ISO-8601(RFC-3339)
                    success = DateTime.TryParseExact(s,
                                                     DATETIME_FROMATS_ISO8602,
                                                     CultureInfo.InvariantCulture,
                                                     DateTimeStyles.None,
                                                     out result);
                }
                else if (s.Contains(":"))
                {
                    //日時と見なす
                    success = DateTime.TryParseExact(s,
                                                     DATETIME_FROMATS,
                                                     CultureInfo.InvariantCulture,
                                                     DateTimeStyles.None,
                                                     out result);
                }
                else if (s.Contains("-"))
                {
                    //日付と見なす
                    success = DateTime.TryParseExact(s,
                                                     DATE_FROMATS_DB,
                                                     CultureInfo.InvariantCulture,
                                                     DateTimeStyles.None,
                                                     out result);
                }
                else if (s.Contains("/"))
                {
                    //日付と見なす
                    success = DateTime.TryParseExact(s,
                                                     DATE_FROMATS,
                                                     CultureInfo.InvariantCulture,
                                                     DateTimeStyles.None,
                                                     out result);
                }
                // When the chosen exact formats fail, or no separator branch applied, control
                // falls through to the general parse with the current culture. A string that
                // misses every exact format can still succeed there.
                if (success)
                    return success;

                return DateTime.TryParse(s, out result);
            }
            catch
            {
                // Any exception from the parse calls, including a culture lookup failure, becomes
                // a plain false.
                return false;
            }
        }

        /// <summary>
        /// <para>文字列を日付時刻に変換します。</para>
        /// <para>文字列が有効な日付時刻に変換できないかブランクの場合は例外が発生します。</para>
        /// </summary>
        /// <param name="s">変換する文字列</param>
        /// <returns>変換結果</returns>
        public static DateTime ParseToDateTime(string s)
        {
            // Unlike TryParseToDateTime, empty input is an error here, and it is reported as
            // InvalidCastException.
            if (String.IsNullOrEmpty(s))
                throw new InvalidCastException("文字列の参照がありません。日付に変換できません。");

            DateTime result;
            if (!TryParseToDateTime(s, out result))
                throw new InvalidCastException("フォーマットが不明です。日付に変換できません。");

            return result;
        }

        /// <summary>
        /// <para>文字列を日付時刻 (データベースに格納する値として適切な日付時刻) に変換します。</para>
        /// <para>文字列が null かブランクの場合は DBNull.Value を返し、文字列が有効な日付時刻に変換できない場合は例外が発生します。</para>
        /// </summary>
        /// <param name="s">変換する文字列</param>
        /// <returns>変換結果</returns>
        /// <remarks>データベースの日付型フィールドに書き込む場合は、通常のDateTimeN型の変数はType.Valueではなく、Type.HasValueで処理を分岐させ、そのままの値を渡してください。</remarks>
        public static Object ParseToDBDateTime(string s)
        {
            // The return type is object so that it can carry either DBNull.Value for blank input
            // or a boxed DateTime. Unparseable text still throws.
            if (String.IsNullOrEmpty(s))
                return DBNull.Value;

            DateTime result;
            if (!TryParseToDateTime(s, out result))
                throw new InvalidCastException("フォーマットが不明です。日付に変換できません。");

            return result;
        }

        /// <summary>
        /// <para>文字列を Nullable(Of DateTime) 型に変換します。</para>
        /// <para>文字列が有効な日付時刻に変換できないかブランクの場合は例外が発生します。</para>
        /// </summary>
        /// <param name="s">変換する文字列</param>
        /// <returns>変換結果</returns>
        public static Nullable<DateTime> ParseToNullableDateTime(string s)
        {
            // Blank input gives null rather than an exception. Text that is present but
            // unparseable still throws InvalidCastException.
            if (String.IsNullOrEmpty(s))
                return null;

            DateTime result;
            if (!TryParseToDateTime(s, out result))
                throw new InvalidCastException("フォーマットが不明です。日付に変換できません。");

            return new Nullable<DateTime>(result);
        }
        #endregion

        #region ファイル
        /// <summary>
        /// 区切り文字を付加して文字列を結合する
        /// </summary>
        /// <param name="delimiter">結合する際の区切り文字</param>
        /// <param name="texts">結合する文字列</param>
        /// <returns>delimiter を挟んで texts を結合した文字列</returns>
        public static string CombineString(string delimiter, params string[] texts)
        {
            // Null or empty entries are skipped, so no delimiter is doubled or left dangling. For
            // example, CombineString(",", "a", "", null, "b") gives "a,b". A call whose texts
            // array is itself null throws when the loop starts.
            var bs = new StringBuilder();

            foreach (var ss in texts)
            {
                if (!string.IsNullOrEmpty(ss))
                {
                    if (bs.Length == 0)
                    {
                        bs.Append(ss);
                    }
                    else
                    {
                        bs.Append(delimiter + ss);
                    }
                }
            }

            return bs.ToString();
        }
        /// <summary>
        /// パスを結合して絶対パスに展開する。path2 が絶対パスの場合、path1 は無視される。
        /// </summary>
        /// <param name="path1">片方のパス</param>
        /// <param name="path2">もう片方のパス</param>
        /// <returns>結合した絶対パス</returns>
        public static string GetFullPathEx(string path1, string path2)
        {
            // A path2 of fewer than three characters is combined with path1, and a null path2
            // makes Path.Combine throw. A drive path or a UNC path is returned as given, without
            // normalization.
            if (path2 != null && ((path2.Length >= 3 && path2.Substring(1, 2) == @":\") || (path2.StartsWith(@"\\"))))
                return path2;

            // GetFullPath resolves a relative result against the process's current directory and
            // collapses "." and ".." segments. A path2 rooted without a drive, such as one
            // starting with a single backslash, is still taken by Path.Combine over path1.
            return System.IO.Path.GetFullPath(System.IO.Path.Combine(path1, path2));
        }

        /// <summary>
        /// フォルダが存在しない場合に空のフォルダを作成する
        /// </summary>
        /// <param name="folderPath">フォルダのパス</param>
        public static void CreateFolderCaseNotExists(string folderPath)
        {
            // OverrideProgramDataRoot in Constz calls this before it runs its callbacks. Because
            // errors are swallowed, the folder may still be missing when this returns, and callers
            // cannot tell.
            if (!System.IO.Directory.Exists(folderPath))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(folderPath);
                }
                catch
                {
                    //エラーは無視
                }
            }
        }

        /// <summary>
        /// 指定したファイルを開いてすべてのテキストを文字列で返す
        /// </summary>
        /// <param name="file">ファイル名</param>
        /// <returns>指定したファイルのすべてのテキストを含む文字列</returns>
        public static string ReadAllText(string file)
        {
            try
            {
                bool bom;
                // A missing file yields an empty byte array rather than an exception.
                var b = ReadAllBytes(file);
                var e = TextEncoding.GetEncoding(b, out bom);
                // When GetEncoding reports a BOM, exactly three leading bytes are skipped.
                // Otherwise the whole buffer is decoded, and any leading U+FEFF characters left by
                // the decoder are trimmed.
                return bom ? e.GetString(b, 3, b.Length - 3) : e.GetString(b).TrimStart('\uFEFF');
            }
            catch
            {
                // Any failure in reading or decoding is reported as an empty string, the same
                // result as for an empty file.
                return "";
            }
        }

        /// <summary>
        /// 指定したファイルを開いてすべてのテキストを文字列で返す
        /// </summary>
        /// <param name="file">ファイル名</param>
        /// <param name="enc">使用する文字コード</param>
        /// <returns>指定したファイルのすべてのテキストを含む文字列</returns>
        public static string ReadAllText(string file, Encoding enc)
        {
            string txt = "";

            // A missing file returns "" without an error. Other I/O errors propagate, unlike the
            // overload that takes no encoding.
            if (File.Exists(file))
            {
                // FileShare.ReadWrite lets the file be read while another process holds it open
                // for writing. StreamReader still honours a byte order mark in place of enc when
                // it finds one.
                using (FileStream fs = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader sr = new StreamReader(fs, enc))
                    txt = sr.ReadToEnd();
            }

            return txt;
        }

        /// <summary>
        /// "\r\n" comes first so that Split treats a CRLF pair as one break, not as "\r" and "\n"
        /// with an empty line between them.
        /// </summary>
        private static readonly string[] NEW_LINE_STRINGS = {"\r\n", "\r", "\n"};
        /// <summary>
        /// 指定したファイルを開いてすべてのテキストを行ごとに文字列配列として返す
        /// </summary>
        /// <param name="file">ファイル名</param>
        /// <returns>指定したファイルのすべてのテキストを含む文字列配列</returns>
        public static string[] ReadAllLines(string file)
        {
            try
            {
                bool bom;
                var b = ReadAllBytes(file);
                var e = TextEncoding.GetEncoding(b, out bom);
                // StringSplitOptions.None keeps empty lines. For example, "a\r\nb\n" gives ["a",
                // "b", ""], and an empty file gives a single empty string.
                return (bom ? e.GetString(b, 3, b.Length - 3) : e.GetString(b).TrimStart('\uFEFF')).Split(NEW_LINE_STRINGS, StringSplitOptions.None);
            }
            catch
            {
                // Only an exception yields an empty array. A readable empty file yields one empty
                // element instead.
                return new string[0];
            }
        }

        /// <summary>
        /// 指定したファイルを開いてすべてのテキストを行ごとに文字列配列として返す
        /// </summary>
        /// <param name="file">ファイル名</param>
        /// <param name="enc">使用する文字コード</param>
        /// <returns>指定したファイルのすべてのテキストを含む文字列配列</returns>
        public static string[] ReadAllLines(string file, Encoding enc)
        {
            // A missing file goes through ReadAllText's "" and becomes a one-element array holding
            // an empty string. Open or decode errors propagate.
            return ReadAllText(file, enc).Split(NEW_LINE_STRINGS, StringSplitOptions.None);
        }

        /// <summary>
        /// 指定したファイルを開いてすべてのバイトを配列に格納して返す
        /// </summary>
        /// <param name="file">ファイル名</param>
        /// <returns>指定したファイルのすべてのテキストを含むバイト配列</returns>
        public static byte[] ReadAllBytes(string file)
        {
            var ret = new byte[0];
            
            if (File.Exists(file))
            {
                using (FileStream fs = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // The buffer is sized from the stream length when the file is opened. The read
                    // is a single call, and the length is cast to int.
                    ret = new byte[fs.Length];
                    fs.Read(ret, 0, (int)fs.Length);
                }
            }

            return ret;
        }



        /// <summary>
        /// 呼び出し元のメソッド名をフル名称で返す
        /// </summary>
        /// <returns>"クラス名.メソッド名"形式の文字列</returns>
        public static string GetMethodFullName()
        {
            // Frame 1 is the method that called GetMethodFullName. ReflectedType.Name gives the
            // class name without its namespace.
            StackFrame sf = new StackFrame(1);
            return sf.GetMethod().ReflectedType.Name + "." + sf.GetMethod().Name;
        }

        /// <summary>
        /// 例外オブジェクトが発生したメソッド名をフル名称で返す
        /// </summary>
        /// <param name="ex">呼出元のメソッド名を取得したい時の例外オブジェクト</param>
        /// <returns>"クラス名.メソッド名"形式の文字列</returns>
        public static string GetMethodFullName(Exception ex)
        {
            if (ex == null || ex.Source == null || ex.StackTrace == null)
                return null;

            // The method name is cut from the stack trace text. For example, with Source
            // "IXTERIX.Common" and a trace line "at IXTERIX.Common.SharedFunction.Foo(String s)",
            // the text between "IXTERIX.Common." and the first "(" is "SharedFunction.Foo".
            var nm = ex.Source + ".";
            var si = ex.StackTrace.IndexOf(nm) + nm.Length;
            var ei = ex.StackTrace.IndexOf("(") - si;
            // When IndexOf finds no match it returns -1, so si drops below nm.Length. A negative
            // ei means no "(" was found, or the first "(" comes before the match.
            if (si < nm.Length || ei < 0)
                return null;

            return ex.StackTrace.Substring(si, ei);
        }

        /// <summary>
        /// 指定した二つの例外オブジェクトのいずれかから発生したメソッド名をフル名称で返す
        /// </summary>
        /// <param name="exPrimary">優先的に呼出元を探す例外オブジェクト</param>
        /// <param name="exSecondary">もう一方の例外オブジェクト</param>
        /// <param name="altName">呼出元のメソッド名が取れない場合に返す代替文字列</param>
        /// <returns>"クラス名.メソッド名"形式の文字列</returns>
        /// <remarks>例外クラスの InnerException プロパティの値は、exSecondary パラメータで渡し、InnerException プロパティを二重指定しない方を推奨します。</remarks>
        public static string GetMethodFullName(
            Exception exPrimary, 
            Exception exSecondary,
            string altName)
        {
            // The lookup falls through from exPrimary to exSecondary to altName. The result is
            // null only when neither exception yields a name and altName is null.
            return GetMethodFullName(exPrimary)
                ?? GetMethodFullName(exSecondary)
                ?? altName;
        }
        #endregion

        #region 入出力時の処理
        /// <summary>
        /// 文字列配列からディクショナリを生成する
        /// </summary>
        /// <param name="array">文字列配列</param>
        /// <returns>ディクショナリ</returns>
        public static Dictionary<string, string> ArrayToDictionaly(params string[] array)
        {
            var ret = new Dictionary<string, string>();

            if (array.Length != 0)
            {
                // Elements are read as key/value pairs. For example, ("a", "1", "b") gives {a:
                // "1", b: null}. Dictionary.Add throws on a repeated key or a null key, and a null
                // array throws at the Length check.
                for (var ind = 0; ind <= array.Length - 1; ind += 2)
                {
                    // This is true only when a value element follows the key at ind. Otherwise
                    // this is the trailing key of an odd-length array.
                    if (array.Length - 2 >= ind)
                    {
                        ret.Add(array[ind], array[ind + 1]);
                    }
                    else
                    {
                        ret.Add(array[ind], null);
                    }
                }
            }

            return ret;
        }

        #endregion

        #region セキュリティ
        /// <summary>
        /// 文字列のMD5ハッシュ値を16進文字列で返す
        /// </summary>
        /// <returns>小文字の16進文字列</returns>
        public static string GetMD5(string s)
        {
            // The string is hashed as UTF-8 bytes and returned as 32 lowercase hex characters,
            // with BitConverter's dashes removed.
            byte[] bytesToCalc = System.Text.Encoding.UTF8.GetBytes(s);
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] result = md5.ComputeHash(bytesToCalc);
            return BitConverter.ToString(result).ToLower().Replace("-", "");
        }

        public static string GetSha256(string s)
        {
            // This uses the same steps as GetMD5, but SHA-256 gives 64 lowercase hex characters.
            byte[] bytesToCalc = System.Text.Encoding.UTF8.GetBytes(s);
            SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider();
            byte[] result = sha256.ComputeHash(bytesToCalc);
            return BitConverter.ToString(result).ToLower().Replace("-", "");
        }

        /// <summary>
        /// HttpWebResponse用のHTTPヘッダーメッセージにあるETag
        /// RFC 2616
        /// </summary>
        /// <param name="fi">FileInfoオブジェクト</param>
        /// <returns></returns>
        public static string GetFileETag(FileInfo fi)
        {
            // Only the file name is used, not its folder. Two files with the same name and last
            // write time therefore get the same tag.
            return GetFileETag(fi.Name, fi.LastWriteTime);
        }
        /// <summary>
        /// キャッシュ用 文字列求める
        /// RFC 2616 "ETag"
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="modDate"></param>
        /// <returns></returns>
        public static string GetFileETag(string fileName, DateTime modDate)
        {
            // The file name and the write time are joined inside quotes and hashed with GetMD5.
            // The time is formatted as given, with no time zone conversion, so the 'T' and 'Z' are
            // copied as literal characters.
            return GetMD5(string.Format("\"{0}+{1:yyyy-MM-ddTHH:mm:ss.fffZ}\"", fileName, modDate)).ToLower();
        }
        #region 管理者権限を所持しているか確認
        /// <summary>
        /// 管理者権限を所持しているか確認する
        /// </summary>
        public static bool IsAdmin()
        {
            WindowsIdentity id = WindowsIdentity.GetCurrent();
            WindowsPrincipal pr = new WindowsPrincipal(id);
            // The check is made against the Windows identity of the current process, tested for
            // the built-in Administrators role.
            return pr.IsInRole(WindowsBuiltInRole.Administrator);
        }
        #endregion
        #endregion

        #region 汎用処理
        /// <summary>
        /// フォルダ以下のファイルとフォルダを全削除
        /// </summary>
        /// <param name="folderPath">folderPath</param>
        public static void DeleteDirectory(string folderPath)
        {
            // Each overload without a flag passes deleteRoot as true.
            DeleteDirectory(new System.IO.DirectoryInfo(folderPath), true);
        }

        public static void DeleteDirectory(string folderPath, bool deleteRoot)
        {
            DeleteDirectory(new System.IO.DirectoryInfo(folderPath), deleteRoot);
        }

        public static void DeleteDirectory(DirectoryInfo di)
        {
            DeleteDirectory(di, true);
        }

        public static void DeleteDirectory(DirectoryInfo di, bool deleteRoot)
        {
            // A folder that does not exist is ignored without an error.
            if (!di.Exists)
                return;

            foreach (var fi in di.GetFiles())
            {
                // The read-only flag is cleared so that the Delete calls below do not fail on
                // these files. Setting Normal also drops any other attributes the file had.
                if ((fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    fi.Attributes = FileAttributes.Normal;
                }
            }

            foreach (var sdi in di.GetDirectories())
            {
                // Subfolders are always removed entirely, whatever deleteRoot is. A false
                // deleteRoot therefore keeps only the top folder.
                DeleteDirectory(sdi, true);
            }

            if ((di.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                // The read-only flag is cleared on the folder itself before it is deleted.
                di.Attributes = System.IO.FileAttributes.Directory;
            }

            // When deleteRoot is false, the contents are deleted and the folder itself is kept.
            if (deleteRoot)
            {
                di.Delete(true);
            }
            else
            {
                // Only files are left at this point, because every subfolder was already removed
                // above.
                foreach (var fi in di.GetFiles())
                    fi.Delete();
            }
        }

        /// <summary>
        /// フォルダ以下のファイルサイズの合計を求める
        /// </summary>
        /// <param name="folderPath">folderPath</param>
        public static long GetDirectorySize(string folderPath)
        {
            return GetDirectorySize(new DirectoryInfo(folderPath));
        }

        public static long GetDirectorySize(DirectoryInfo dirInfo)
        {
            long size = 0;

            // Only file lengths are summed, recursively through subfolders. A folder that does not
            // exist makes GetFiles throw.
            foreach (var fi in dirInfo.GetFiles())
            {
                size += fi.Length;
            }

            foreach (var sdi in dirInfo.GetDirectories())
            {
                size += GetDirectorySize(sdi);
            }


            return size;
        }

        public static bool IsInDesignMode()
        {
            // This always returns false.
            return false;
        }
        /// <summary>
        /// 実行しているアセンブリからDLLのパスを返す
        /// </summary>
        /// <param name="executingAssembly">実行しているアセンブリ</param>
        /// <returns>DLLのパス</returns>
        public static string GetDllPath(System.Reflection.Assembly executingAssembly)
        {
            // CodeBase is a URI string, so LocalPath turns a file URI into a local file system
            // path.
            Uri u = new Uri(executingAssembly.CodeBase);
            return u.LocalPath;
        }

        /// <summary>
        /// 二つのパスのファイルが同じものであるか
        /// </summary>
        /// <param name="path1">ファイルのパス</param>
        /// <param name="path2">もう一方のファイルのパス</param>
        /// <returns>同じファイルであればTrue</returns>
        public static bool IsSameFile(string path1, string path2)
        {
            try
            {
                var fi1 = new FileInfo(path1);
                var fi2 = new FileInfo(path2);

                // Contents are compared, not identity. Two separate files with equal bytes return
                // true, and a missing file returns false.
                if (!fi1.Exists || !fi2.Exists)
                    return false;
                if (fi1.Length != fi2.Length)
                    return false;

                using (var fs1 = File.Open(path1, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var fs2 = File.Open(path2, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // The lengths were checked equal, so both streams reach their end together.
                    // The loop stops when fs1 reports -1.
                    while (true)
                    {
                        var b1 = fs1.ReadByte();
                        if (b1 == -1) break;

                        if (b1 != fs2.ReadByte())
                            return false;
                    }
                }
                return true;
            }
            catch
            {
            }
            // Any exception while opening or reading counts as "not the same".
            return false;
        }

        public static int XElementToStringInteger(XElement elem, int @default)
        {
            var iValue = 0;
            // Only the first child element named "value" is read. When there is none, First
            // throws, and that exception is not caught here.
            if (int.TryParse(
                elem.Elements("value").First().Value,
                out iValue))
            {
                return iValue;
            }
            else
            {
                try
                {
                    // The exception is thrown and caught at once, so the failure is logged with
                    // code 3010 and never reaches the caller. The caller gets @default instead.
                    throw new BaseException(
                        LogLevel.Warning,
                        3010,
                        string.Format("上書きコンフィグ項目「{0}」のInteger変換に失敗しました。設定は適用されません。", elem),
                        null);
                }
                catch (BaseException e)
                {
                    Log.WriteException(e);
                }
            }

            return @default;
        }

        public static StringCollection XElementToStringCollection(XElement elem, StringCollection @default)
        {
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(StringCollection));

                // The expected shape is value/ArrayOfString. A missing element, malformed XML or a
                // failed deserialize all fall into the catch, which logs code 3011 and returns
                // @default.
                using (var textReader = new StringReader(
                        elem.Elements("value").Elements("ArrayOfString").First().ToString()))
                {
                    // The as cast yields null if the deserialized object is not a
                    // StringCollection, and null is returned in that case.
                    return xs.Deserialize(textReader) as StringCollection;
                }
            }
            catch (Exception ex)
            {
                try
                {
                    throw new BaseException(
                        LogLevel.Warning,
                        3011,
                        string.Format("上書きコンフィグ項目「{0}」のデシリアライズに失敗しました。設定は適用されません。", elem),
                        ex);
                }
                catch (BaseException e)
                {
                    Log.WriteException(e);
                }
            }

            return @default;
        }
        #endregion

        #region 追加機能 (2013-12-02)
        public static string ByteDataToString(byte[] data)
        {
            // A null array gives null, and an empty array gives an empty string. A UTF-8 byte
            // order mark is dropped by the reader rather than returned.
            if (data == null) return null;

            using (MemoryStream ms = new MemoryStream(data))
            using (StreamReader sr = new StreamReader(ms, Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }

        #endregion

        #region 拡張メソッド
        /// <summary>
        /// <para>文字列をGUID型に変換します。</para>
        /// </summary>
        /// <param name="obj">string or GUID </param>
        /// <returns>変換結果(GUID)</returns>
        public static Guid GetGuid(object obj)
        {

            // A Guid is returned as it is. A string goes through Guid.Parse, which throws on bad
            // text. Null or any other type gives Guid.Empty.
            if (obj is Guid)
            {
                return (Guid)obj;
            }
            else if (obj is String)
            {
                return Guid.Parse((String)obj);
            }
            else return Guid.Empty;
        }
        #endregion

    }
}
