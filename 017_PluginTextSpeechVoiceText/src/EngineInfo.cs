/*
 * Describes one voice of a speech engine: its speaker, language, sampling rate, IDs and DLL paths.
 * IsFilled tells whether the required fields are set. CompareTo orders voices by sampling rate,
 * highest first, then by language code, then by speaker name, placing null strings after non-null
 * ones.
 */
using System;

namespace Plugin.TextSpeech.VoiceText
{
    public class EngineInfo : IComparable<EngineInfo>
    {
        /// <summary>
        /// 話者名
        /// </summary>
        public string Speaker { get; set; }
        /// <summary>
        /// 言語コード
        /// </summary>
        public string IsoCode { get; set; }
        /// <summary>
        /// 言語名
        /// </summary>
        public string Lang { get; set; }
        /// <summary>
        /// サンプリング周波数名
        /// </summary>
        public string Sampling { get; set; }
        /// <summary>
        /// サンプリング周波数
        /// </summary>
        public int SamplingRate { get; set; }
        /// <summary>
        /// 話者ID
        /// </summary>
        public int SpeakerID { get; set; }
        /// <summary>
        /// 話者DLLのパス
        /// </summary>
        public string DllPath { get; set; }
        /// <summary>
        /// ローダDLLのパス
        /// </summary>
        public string LoaderPath { get; set; }
        /// <summary>
        /// 話者
        /// </summary>
        public string Talker { get; set; }

        /// <summary>
        /// 情報がすべて設定されていればtrue
        /// </summary>
        public bool IsFilled
        {
            get
            {
                // LoaderPath is not checked, so an entry without a loader path can still count as
                // filled. A value of zero counts as unset for SamplingRate and SpeakerID.
                if (string.IsNullOrEmpty(this.Speaker)
                    || string.IsNullOrEmpty(this.IsoCode)
                    || string.IsNullOrEmpty(this.Lang)
                    || string.IsNullOrEmpty(this.Sampling)
                    || string.IsNullOrEmpty(this.DllPath)
                    || string.IsNullOrEmpty(this.Talker)
                    || this.SamplingRate == 0
                    || this.SpeakerID == 0)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// サンプリング周波数&言語コード&話者名
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(EngineInfo other)
        {
            // A null other sorts after this instance.
            if (other == null) return -1;

            int sampleComp = this.SamplingRate.CompareTo(other.SamplingRate);
            // The result is negated to put higher rates first. For example, 22050 against 16000
            // gives 1, which is returned as -1, so the 22050 entry comes first.
            if (sampleComp != 0)
            {
                // サンプリング周波数が異なる場合
                // 高い方を優先とする。
                return -sampleComp;
            }
            else
            {
                // 言語コードが異なっていれば
                var isoComp =
                    this.IsoCode == null
                    ? (other.IsoCode == null ? 0 : 1)
                    : other.IsoCode == null ? -1 : this.IsoCode.CompareTo(other.IsoCode);

                // A null IsoCode sorts after any non-null code. Non-null codes use
                // string.CompareTo, which is culture-sensitive and distinguishes case.
                if (isoComp != 0)
                {
                    return isoComp;
                }
                else
                {
                    // 言語コードが同じ場合。
                    // 話者名で比較する。
                    return this.Speaker == null
                        ? (other.Speaker == null ? 0 : 1)
                        : (other.Speaker == null ? -1 : this.Speaker.CompareTo(other.Speaker));
                }
            }
        }
    }
}
