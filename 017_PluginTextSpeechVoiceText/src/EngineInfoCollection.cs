/*
 * A list of EngineInfo with helpers that work by language code. GetIsoCodes keeps the first
 * spelling of each code in list order. GetSubsetByIsoCode returns a new collection that holds the
 * matching entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.TextSpeech.VoiceText
{
    /// <summary>
    /// EngineInfoのコレクション
    /// </summary>
    public class EngineInfoCollection : List<EngineInfo>
    {
        /// <summary>
        /// 言語コード(重複なし)を取り出す。
        /// </summary>
        /// <returns></returns>
        public List<string> GetIsoCodes()
        {
            List<string> result = new List<string>();
            foreach (var item in this)
            {
                // This is the LINQ Contains with an ordinal, case-insensitive comparer, so "ja-JP"
                // and "JA-JP" collapse to whichever comes first. A null IsoCode is added only
                // once.
                if (!result.Contains(item.IsoCode, StringComparer.OrdinalIgnoreCase))
                {
                    result.Add(item.IsoCode);
                }
            }
            return result;
        }

        /// <summary>
        /// ある言語コードだけでの話者コレクションを取り出す。
        /// </summary>
        /// <param name="isoCode"></param>
        /// <returns></returns>
        public EngineInfoCollection GetSubsetByIsoCode(string isoCode)
        {
            EngineInfoCollection result = new EngineInfoCollection();
            foreach (var item in this)
            {
                // string.Compare with ignoreCase true compares in the current culture, not
                // ordinally as GetIsoCodes does.
                if (string.Compare(isoCode, item.IsoCode, true) == 0)
                {
                    result.Add(item);
                }
            }
            return result;
        }
    }
}
