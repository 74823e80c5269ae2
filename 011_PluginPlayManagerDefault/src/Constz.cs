using IXTERIX.Common;

namespace Plugin.PlayManager.Default
{
    /// <summary>
    /// Constzクラス参照
    /// </summary>
    internal class Constz : IXTERIX.Common.Constz
    {
        #region 言語選択肢(KEY-VALUEList)の既定値

        /// <summary>
        /// 言語選択肢(日  キー)
        /// </summary>
        public const string LANGUAGES_DEF_KEY_NO1 = "ja";
        /// <summary>
        /// 言語選択肢(日 値)
        /// </summary>
        public const string LANGUAGES_DEF_VAL_NO1 = "日";
        /// <summary>
        /// 言語選択肢(英  キー)
        /// </summary>
        public const string LANGUAGES_DEF_KEY_NO2 = "en";
        /// <summary>
        /// 言語選択肢(英 値)
        /// </summary>
        public const string LANGUAGES_DEF_VAL_NO2 = "英";
        /// <summary>
        /// 言語選択肢(中  キー)
        /// </summary>
        public const string LANGUAGES_DEF_KEY_NO3 = "zh";
        /// <summary>
        /// 言語選択肢(中 値)
        /// </summary>
        public const string LANGUAGES_DEF_VAL_NO3 = "中";
        /// <summary>
        /// 言語選択肢(韓  キー)
        /// </summary>
        public const string LANGUAGES_DEF_KEY_NO4 = "ko";
        /// <summary>
        /// 言語選択肢(韓 値)
        /// </summary>
        public const string LANGUAGES_DEF_VAL_NO4 = "韓";

        #endregion

        #region 繰り返す回数(KEY-VALUEList)の既定値

        /// <summary>
        /// 回数選択肢の上限
        /// </summary>
        public const int MAX_REPEAT = 10;
        /// <summary>
        /// 回数選択肢(なし)
        /// </summary>
        public const int REPEATS_DEF_NO1_KEY = 1;
        /// <summary>
        /// 回数選択肢(なし)
        /// </summary>
        public const string REPEATS_DEF_NO1_VAL = "なし";
        /// <summary>
        /// 回数選択肢(2回)
        /// </summary>
        public const int REPEATS_DEF_NO2_KEY = 2;
        /// <summary>
        /// 回数選択肢(2回)
        /// </summary>
        public const string REPEATS_DEF_NO2_VAL = "2回";
        /// <summary>
        /// 回数選択肢(∞)
        /// </summary>
        public const int REPEATS_DEF_NO3_KEY = -1;
        /// <summary>
        /// 回数選択肢(∞)
        /// </summary>
        public const string REPEATS_DEF_NO3_VAL = "∞";

        #endregion

        #region 繰り返す間隔(KEY-VALUEList)の既定値

        /// <summary>
        /// インターバル選択肢の上限
        /// </summary>
        public const int MAX_INTERVAL = 900;
        /// <summary>
        /// インターバル選択肢(なし)
        /// </summary>
        public const int INTERVAL_DEF_NO1_KEY = 0;
        /// <summary>
        /// インターバル選択肢(なし)
        /// </summary>
        public const string INTERVAL_DEF_NO1_VAL = "なし";
        /// <summary>
        /// インターバル選択肢(10秒)
        /// </summary>
        public const int INTERVAL_DEF_NO2_KEY = 10;
        /// <summary>
        /// インターバル選択肢(10秒)
        /// </summary>
        public const string INTERVAL_DEF_NO2_VAL = "10秒";
        /// <summary>
        /// インターバル選択肢(30秒)
        /// </summary>
        public const int INTERVAL_DEF_NO3_KEY = 30;
        /// <summary>
        /// インターバル選択肢(30秒)
        /// </summary>
        public const string INTERVAL_DEF_NO3_VAL = "30秒";
        /// <summary>
        /// インターバル選択肢(60秒)
        /// </summary>
        public const int INTERVAL_DEF_NO4_KEY = 60;
        /// <summary>
        /// インターバル選択肢(60秒)
        /// </summary>
        public const string INTERVAL_DEF_NO4_VAL = "60秒";

        #endregion

        #region 停止動作(KEY-VALUEList)の既定値

        /// <summary>
        /// 停止動作選択肢(すぐに停止する)
        /// </summary>
        public const int STOP_BEHAVIORS_DEF_NO1_KEY = 0;
        /// <summary>
        /// 停止動作選択肢(すぐに停止する)
        /// </summary>
        public const string STOP_BEHAVIORS_DEF_NO1_VAL = "すぐに停止する";
        /// <summary>
        /// 停止動作選択肢(放送中のスクリプトで停止する)
        /// </summary>
        public const int STOP_BEHAVIORS_DEF_NO2_KEY = 1;
        /// <summary>
        /// 停止動作選択肢(放送中のスクリプトで停止する)
        /// </summary>
        public const string STOP_BEHAVIORS_DEF_NO2_VAL = "放送中のスクリプトで停止する";

        #endregion

        #region 最終選択情報(Ineteger・List)の既定値

        /// <summary>
        /// 最終言語(ja)
        /// </summary>
        public const string LAST_LANGUAGES_DEF_NO1 = "ja";
        /// <summary>
        /// 最終言語(en)
        /// </summary>
        public const string LAST_LANGUAGES_DEF_NO2 = "en";
        /// <summary>
        /// 最終言語(zh)
        /// </summary>
        public const string LAST_LANGUAGES_DEF_NO3 = "zh";
        /// <summary>
        /// 最終言語(ko)
        /// </summary>
        public const string LAST_LANGUAGES_DEF_NO4 = "ko";
        /// <summary>
        /// 最終回数
        /// </summary>
        public const int LAST_REPEAT_DEF = 1;
        /// <summary>
        /// 最終間隔
        /// </summary>
        public const int LAST_INTERVAL_DEF = 0;
        /// <summary>
        /// 最終停止動作
        /// </summary>
        public const int LAST_STOP_BEHAVIOR_DEF = 0;
        /// <summary>
        /// くり返し
        /// </summary>
        public const bool CAN_REPEAT_DEF = true;

        #endregion

        #region スクリプト編集のインターバル設定(Ineteger)の既定値

        /// <summary>
        /// スクリプト編集のインターバル設定上限(最大値)
        /// </summary>
        public const int MAX_SCRIPT_INTERVAL_MAX = 36000;
        /// <summary>
        /// スクリプト編集のインターバル設定上限(最小値)
        /// </summary>
        public const int MAX_SCRIPT_INTERVAL_MIN = 600;
        /// <summary>
        /// スクリプト編集のインターバル設定上限(既定値)
        /// </summary>
        public const int MAX_SCRIPT_INTERVAL_DEF = 600;
        /// <summary>
        /// スクリプト編集のインターバル設定(既定値)
        /// </summary>
        public const int SCRIPT_INTERVAL_DEF = 10;

        #endregion

        #region スクリプト編集のインターバル設定変更送り値(Ineteger-Stirng)の既定値

        /// <summary>
        /// スクリプト編集のインターバル設定変更送り値(最小値)
        /// </summary>
        public const int SCRIPT_INTERVAL_PITCH_MIN = 1;
        /// <summary>
        /// スクリプト編集のインターバル設定変更送り文字(最大バイト数)
        /// </summary>
        public const int SCRIPT_INTERVAL_PITCH_STR_LENGTH_MAX = 8;
        /// <summary>
        /// スクリプト編集のインターバル設定変更送り値(0.1秒)
        /// </summary>
        public const int SCRIPT_INTERVAL_PITCH_DEF_NO1_KEY = 1;
        /// <summary>
        /// スクリプト編集のインターバル設定変更送り値(0.1秒)
        /// </summary>
        public const string SCRIPT_INTERVAL_PITCH_DEF_NO1_VAL = "0.1秒";
        /// <summary>
        /// スクリプト編集のインターバル設定変更送り値(1.0秒)
        /// </summary>
        public const int SCRIPT_INTERVAL_PITCH_DEF_NO2_KEY = 10;
        /// <summary>
        /// スクリプト編集のインターバル設定変更送り値(1.0秒)
        /// </summary>
        public const string SCRIPT_INTERVAL_PITCH_DEF_NO2_VAL = "1.0秒";
        /// <summary>
        /// スクリプト編集のインターバル設定変更送り値(5.0秒)
        /// </summary>
        public const int SCRIPT_INTERVAL_PITCH_DEF_NO3_KEY = 50;
        /// <summary>
        /// スクリプト編集のインターバル設定変更送り値(5.0秒)
        /// </summary>
        public const string SCRIPT_INTERVAL_PITCH_DEF_NO3_VAL = "5.0秒";
        /// <summary>
        /// スクリプト編集のインターバル設定変更送り値(10.0秒)
        /// </summary>
        public const int SCRIPT_INTERVAL_PITCH_DEF_NO4_KEY = 100;
        /// <summary>
        /// スクリプト編集のインターバル設定変更送り値(10.0秒)
        /// </summary>
        public const string SCRIPT_INTERVAL_PITCH_DEF_NO4_VAL = "10.0秒";

        #endregion

        #region ログ形式(List)の既定値

        /// <summary>
        /// 一括作成形式：一日単位CSV形式
        /// </summary>
        public const string CSV_PERDAY = "CSV_PERDAY";
        /// <summary>
        /// 一括作成形式：一日単位LOG形式
        /// </summary>
        public const string LOG_PERDAY = "LOG_PERDAY";
        /// <summary>
        /// 単発作成形式：CSV形式
        /// </summary>
        public const string CSV_ONESHOT = "CSV_ONESHOT";
        /// <summary>
        /// 単発作成形式：LOG形式
        /// </summary>
        public const string LOG_ONESHOT = "LOG_ONESHOT";

        #endregion
    }
}
