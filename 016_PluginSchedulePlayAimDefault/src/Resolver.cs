/*
 * Resolves schedule-play variables and conditions for two business kinds, "Schedule" and
 * "Traffic", on behalf of a resolver host. EnumVariableParams gathers per-hint values from the
 * shared VariableContainer instance. ApplyCondition accepts any non-null condition for a supported
 * business. ConvertVariable looks up a value in business.Data and passes it to the host's
 * ConvertVariablePrompt. The host is stored by Release, so Release has to be called before
 * ConvertVariable can forward any value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IXTERIX.Broadcasting;
using IXTERIX.Scripting;

namespace Plugin.SchedulePlay.AimDefault
{
    internal class Resolver : IBusinessResolverWithoutUi
    {
        #region フィールド変数

        /// <summary>
        /// Assigned by Release and used by every ConvertVariable path that finds a value, to
        /// perform the actual conversion.
        /// </summary>
        protected IBusinessResolverHost _host;

        #endregion

        #region プロパティ

        /// <summary>
        /// サポートするビジネスロジック名の一覧
        /// </summary>
        protected readonly string[] SUPPORTED_BUSINESSES = { "Schedule", "Traffic" };

        #endregion

        #region コンストラクタ

        #endregion

        #region メソッド
        /// <summary>
        /// ヒントごとの可変部の値（キー, 変換したテキスト）の一覧。値の無いヒントは含まない
        /// </summary>
        public Dictionary<string, List<KeyValuePair<string, string>>> EnumVariableParams(string[] hints, Func<string, string, string> converter)
        {
            var ret = new Dictionary<string, List<KeyValuePair<string, string>>>();
            // Null and empty hints are skipped and duplicates collapsed, so each hint is queried
            // once; for example {"a", "", "a", null} yields a single lookup for "a".
            foreach (var hint in hints.Where(h => !string.IsNullOrEmpty(h)).Distinct())
            {
                var values = VariableContainer.GetInstance().EnumVariableParams(hint, converter);
                // A null result leaves the hint out of the dictionary entirely rather than mapping
                // it to an empty list.
                if (values != null)
                {
                    // ToList runs the returned sequence once, here, so the caller receives a
                    // materialized list.
                    ret[hint] = values.ToList();
                }
            }
            return ret;
        }
        /// <summary>
        /// ホストを受け取る
        /// </summary>
        /// <param name="businessResolverHost"></param>
        public void Release(IBusinessResolverHost businessResolverHost)
        {
            // Stores the host for later ConvertVariable calls; any earlier host is replaced.
            _host = businessResolverHost;
        }
        /// <summary>
        /// 条件を適用する
        /// </summary>
        /// <param name="business"></param>
        /// <param name="condition"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool ApplyCondition(Business business, Condition condition, out bool result)
        {
            // result is set to true on every path, including the false returns, so only the return
            // value distinguishes the outcomes.
            result = true;
            // Both supported keys return true, so the method returns true exactly when business is
            // non-null, its Key is "Schedule" or "Traffic", and condition is non-null; the
            // condition's contents are never inspected.
            if (business != null && SUPPORTED_BUSINESSES.Contains(business.Key))
            {
                // ビジネス情報とサポートする条件の一致チェック
                if (condition != null)
                {
                    if (business.Key == "Schedule")
                    {
                        return true;// スケジュールは常にtrueを返す
                    }
                    // トラフィック情報
                    if (business.Key == "Traffic")
                    {
                        return true;
                    }
                }
            }
            // ビジネス指定と条件指定が一致しない場合
            return false;
        }
        /// <summary>
        /// 変数を変換する
        /// </summary>
        /// <param name="business"></param>
        /// <param name="varp"></param>
        /// <returns></returns>
        public bool ConvertVariable(Business business, VariablePrompt varp)
        {
            if (business != null && SUPPORTED_BUSINESSES.Contains(business.Key))
            {
                // ビジネス情報とサポートする条件の一致チェック
                if (varp != null)
                {
                    // スケジュールデータ
                    if (business.Key == "Schedule")
                    {
                        // The hint is lowercased before comparing, so "Time" and "TIME" both take
                        // this branch; for Schedule the lookup key comes from the hint, not from
                        // varp.Key.
                        if (varp.Hint.ToLower() == "time")
                        {
                            // 時刻情報
                            if (business.Data.ContainsKey("time"))
                            {
                                if (business.Data["time"] != null)
                                {
                                    DateTime time = business.Data["time"];
                                    // The time is wrapped in a one-element object array, while
                                    // other Schedule values are passed unwrapped.
                                    return _host.ConvertVariablePrompt(varp, new object[] { time });
                                }
                            }
                        }
                        else
                        {
                            // Any other hint is lowercased and used directly as a Data key, e.g.
                            // hint "Title" reads Data["title"]; a missing key or null value falls
                            // through to return false.
                            string varKey = varp.Hint.ToLower();
                            if (business.Data.ContainsKey(varKey))
                            {
                                if (business.Data[varKey] != null)
                                {
                                    return _host.ConvertVariablePrompt(varp, business.Data[varKey]);
                                }
                            }
                        }
                        return false;
                    }
                    // トラフィック情報の変数は、便宜上、
                    //  ${\トラフィック名.Yes}
                    //  ${\トラフィック名.Time}
                    // のようなキーを指定する。
                    if (business.Key == "Traffic")
                    {
                        // 時刻情報
                        if (varp.Hint.ToLower() == "time")
                        {
                            // A varp.Key such as "ABC.Time" becomes ["abc", "time"]; only the
                            // first segment is compared later, and a key without a dot is
                            // rejected.
                            string[] varpKeys = varp.Key.ToLower().Split('.');
                            if (varpKeys.Length > 1)
                            {
                                // 検知時刻の有無をチェック
                                DateTime? time = business.Data.Keys
                                    .Where(key => business.Data[key] != null)
                                    .Where(key => {
                                        // キーを「YTA101WICED012.Yes」と「YTA101WICED012.Time」に分離
                                        //   先頭を見て一致すればtrue
                                        string[] keys = key.Split('.');
                                        // Data keys are not lowercased, so a Data key matches only
                                        // if its prefix is already lowercase; e.g. Data key
                                        // "abc.yes" matches varp key "ABC.Time", but "ABC.yes"
                                        // does not.
                                        if (keys.Length > 1 && keys[0] == varpKeys[0])
                                        {
                                            return true;
                                        }
                                        return false;
                                    })
                                    .Select(key => business.Data[key] as DateTime?)// 時刻情報
                                    .Where(t => t.HasValue)
                                    .FirstOrDefault();
                                // The first matching entry that holds a DateTime is taken; when no
                                // matching entry holds one, no value is passed.
                                if (time.HasValue)
                                {
                                    // Passed as a single DateTime, not wrapped in an array as in
                                    // the Schedule branch.
                                    return _host.ConvertVariablePrompt(varp, time.Value);
                                }
                            }
                        }
                        else
                        {
                            // Non-time Traffic hints use the whole lowercased varp.Key, e.g.
                            // "ABC.Yes" reads Data["abc.yes"], unlike Schedule, which keys on the
                            // hint.
                            string varKey = varp.Key.ToLower();
                            if (business.Data.ContainsKey(varKey))
                            {
                                if (business.Data[varKey] != null)
                                {
                                    return _host.ConvertVariablePrompt(varp, business.Data[varKey]);
                                }
                            }
                        }
                    }
                }
            }
            // Reached for an unsupported or null business, a null varp, or a Traffic lookup that
            // found nothing to convert.
            return false;
        }
        #endregion
    }
}
