/*
 * Indexes sound files under given folders by a dotted key and picks the best file for a language
 * and talker. Initialize turns each file's relative path, minus its extension, into a key. It
 * files the key in a bucket whose name is lowercased and has the first "l.<lang>.<talker>" block
 * replaced by "l.*.*", so variants of one prompt share a bucket. Select builds the bucket name the
 * same way from the request, scores each candidate, sorts the bucket by descending score, and
 * returns the top key or null. Select finds nothing until Initialize has run, and Dispose empties
 * the index.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using IXTERIX.Broadcasting;
using IXTERIX.Language;
using IXTERIX.Plugin;

namespace Plugin.PromptSelector
{
    public class PromptSelector : IPromptSelector, IDisposable
    {
        private bool _isInitialized = false;

        private Dictionary<string, PromptKeyCollection> _promptDic = new Dictionary<string, PromptKeyCollection>();
        private Regex _r;

        public PromptSelector()
        {
            // Matches the first segment that is a lowercase "l" at the start or after a dot,
            // followed by language and talker segments. For example, "greet.l.ja.f1.hello" gives
            // before "greet.", lang "ja", talker "f1" and after ".hello".
            _r = new Regex(@"^(?<before>.*?)(?<=^|\.)(?<paramblock>l\.(?<lang>[^.]*)\.(?<talker>[^.]*))(?<after>.*)$");
        }

        public bool IsInitialized
        {
            get { return _isInitialized; }
        }

        public void Initialize(string[] folders)
        {
            foreach (string f in folders)
            {
                // The length counts the folder plus one separator, so the substring below starts
                // just after it.
                int dirLength = f.EndsWith(@"\") ? f.Length : f.Length + 1 ;  // "\"を付ける場合はその分減らす
                foreach (string a in Directory.EnumerateFiles(f, "*.*", SearchOption.AllDirectories))
                {
                    string ext = Path.GetExtension(a);
                    if (Constz.SoundFileExtentions.Contains(ext))
                    {
                        // For folder "C:\snd" (dirLength 7) and file
                        // "C:\snd\greet\l\ja\f1\hello.wav" (length 30), len is 30 - 11 = 19. That
                        // yields "greet\l\ja\f1\hello" and the key "greet.l.ja.f1.hello".
                        int len = a.Length - (dirLength + ext.Length);
                        string k = a.Substring(dirLength, len).Replace(@"\", ".");

                        PromptKeyInfo pki;
                        Match m = _r.Match(k);
                        if (m.Success)
                        {
                            // When nothing follows the block, the talker segment is the file name
                            // itself, so the entry gets no talker. For example, "greet.l.ja.f1"
                            // stores language "ja" and an empty talker.
                            if (m.Groups["after"].Value.Length < 1)
                            {
                                pki = new PromptKeyInfo(k, m.Groups["lang"].Value, "");
                            }
                            else
                            {
                                pki = new PromptKeyInfo(k, m.Groups["lang"].Value, m.Groups["talker"].Value);
                            }
                        }
                        else
                        {
                            pki = new PromptKeyInfo(k);
                        }
                        string dk = CreateDicKey(m, k);
                        
                        // A bucket name ending in "*" means the block ended the key, so the
                        // file-name segment is appended. "greet.l.ja.f1" then lands in
                        // "greet.l.*.*.f1" instead of "greet.l.*.*".
                        if (dk[dk.Length - 1] == '*'){
                            dk = dk + "." + m.Groups["talker"].Value;
                        }
                        if (_promptDic.ContainsKey(dk))
                        {
                            PromptKeyCollection pc = _promptDic[dk];
                            // A key that differs only in case from one already stored is skipped,
                            // so the first file found is kept.
                            if (!pc.ContainsPromptKey(k))
                            {
                                pc.Add(pki);
                            }
                        }
                        else
                        {
                            _promptDic.Add(dk, new PromptKeyCollection() { pki });
                        }
                    }
                }
            }
            _isInitialized = true;
        }

        public string Select(string selectKey, string language, string talker)
        {
            if (string.IsNullOrEmpty(selectKey))
            {
                return null;
            }

            Match m = _r.Match(selectKey);
            PromptKeyInfo selectPki = null;
            if (m.Success)
            {
                // A language or talker written in the request key overrides the argument, and an
                // empty segment keeps the argument's value.
                if (!string.IsNullOrEmpty(m.Groups["lang"].Value))
                {
                    language = m.Groups["lang"].Value;
                }
                if (!string.IsNullOrEmpty(m.Groups["talker"].Value))
                {
                    talker = m.Groups["talker"].Value;
                }
                selectPki = new PromptKeyInfo(selectKey, language, talker);
            }
            string dicKey = CreateDicKey(m, selectKey);


            if (!_promptDic.ContainsKey(dicKey))
            {
                return null;
            }

            PromptKeyCollection items = _promptDic[dicKey];

            if (items == null || items.Count == 0)
            {
                return null;
            }
            // A key without a block that names exactly one file is returned without scoring.
            if (items.Count == 1 && !m.Success)
            {
                return items[0].Key;
            }

            // Scores live on the shared entries, so they are reset first. If the request key did
            // not match the pattern, nothing is scored, so several candidates give null.
            items.ClearScores();

            if (selectPki != null)
            {
                ResolvedLangageInfo rli = Resolver.Resolve(selectPki.Language);
                foreach (PromptKeyInfo i in items)
                {
                    i.Score = Scoring(i, selectPki, rli);
                }
            }
            items.Sort();
            // After the descending sort, index 0 holds the best score, and zero means no candidate
            // passed the language test.
            if (items[0].Score == 0)
            {
                return null;
            }
            else {
                return items[0].Key;
            }
        }

        private byte Scoring(PromptKeyInfo candPki, PromptKeyInfo selectPki, ResolvedLangageInfo rli)
        {
            // Language decides eligibility. A match in the resolved list, ignoring case, adds 2;
            // an exact match with the fallback adds 1; anything else returns 0 at once.
            byte w0 = 0;

            // lang
            if (rli.Resolved.Contains(candPki.Language, StringComparer.OrdinalIgnoreCase))
            {
                w0 += 2;
            }
            else if (rli.FallBack == candPki.Language)
            {
                w0 += 1;
            }
            else
            {
                return 0;
            }

            // talker。*は、前方一致とする。
            if (string.IsNullOrEmpty(selectPki.Talker) || selectPki.Talker == candPki.Talker || selectPki.Talker == "*")
            {
                // An empty talker, an equal talker or a bare "*" in the request earns the full 20,
                // giving a top score of 22.
                w0 += 20;
            }
            else if (selectPki.Talker.EndsWith("*"))
            {
                // A trailing "*" asks for a prefix match after every "*" is removed, so "f*"
                // accepts both "f1" and "f2".
                if (candPki.Talker.StartsWith(selectPki.Talker.Replace("*", "")))
                {
                    w0 += 20;
                }
            }
            else
            {
                // Otherwise prefixes of the request talker are tried, from one character shorter
                // down to one character, and the first that starts the candidate's talker adds 10.
                // For request "f12" and candidate "f13", the prefix "f1" matches, so a resolved
                // language scores 12. With no matching prefix, only the language points remain.
                int maxTalkLength = selectPki.Talker.Length;
                for (int subLen = 1; subLen < maxTalkLength; subLen++)
                {
                    if (candPki.Talker.StartsWith(selectPki.Talker.Substring(0, maxTalkLength - subLen)))
                    {
                        w0 += 10;
                        break;
                    }
                }
            }
            return w0;
        }

        /// <summary>
        /// Lowercases the key and, when it matched, swaps the block for "l.*.*". So
        /// "Greet.l.ja.f1.Hello" and "greet.l.en.m2.hello" both become "greet.l.*.*.hello".
        /// </summary>
        private string CreateDicKey(Match m, string key)
        {
            string k = string.Empty;
            if (m.Success)
            {
                k = string.Join("", new string[]{m.Groups["before"].Value.ToLower(),
                "l.*.*",
                m.Groups["after"].Value.ToLower()});
            }
            else
            {
                k = key.ToLower();
            }
            return k;

        }

        #region IDisposable Support

        /// <summary>
        /// Runs only once; it empties every bucket and the dictionary, after which Select returns
        /// null for any key.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                foreach (PromptKeyCollection p in _promptDic.Values)
                {
                    p?.Clear();
                }
                _promptDic.Clear();

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        private bool _isDisposed = false;
    }
}
