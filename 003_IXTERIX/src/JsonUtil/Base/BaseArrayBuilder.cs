/*
 * Builds the text of a JSON array from values added one by one. Each element is kept as a
 * pre-rendered string in _data, with a matching flag in _quates saying whether ToString must wrap
 * it in double quotes. Every Add and AddRange overload appends to both lists together, so index i
 * of one list always describes index i of the other, and Clear and Clone keep that pairing too.
 * ToString walks the pairs in insertion order and writes null entries as the bare literal null.
 * Quoted entries go through the subclass's Escape, and every other entry is written as it is.
 * Subclasses supply only Escape, and the base class never escapes unquoted text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;

namespace IXTERIX.JsonUtil.Base
{
    /// --------------------------------------------------------------------------------
    /// <summary>
    /// 抽象クラス：ArrayBuilder基底クラス
    /// </summary>
    /// --------------------------------------------------------------------------------
    public abstract class BaseArrayBuilder : ICloneable
    {
        /// --------------------------------------------------------------------------------
        /// <summary>
        /// エスケープ処理
        /// </summary>
        /// <param name="s">エスケープ対象文字列</param>
        /// <returns>エスケープ処理された文字列</returns>
        /// <remarks>
        /// 各具象クラスでオーバーライドして、処理を追加する。
        /// </remarks>
        /// --------------------------------------------------------------------------------
        protected abstract string Escape(string s);

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// 要素の追加
        /// </summary>
        /// <param name="value">要素に格納する値</param>
        /// --------------------------------------------------------------------------------
        public void Add(bool value)
        {
            // Booleans become the lowercase literals true or false from ValueConverter and stay
            // unquoted, so they read as JSON booleans.
            this._data.Add(ValueConverter.ValueToString(value));
            this._quates.Add(false);
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// 要素の追加
        /// </summary>
        /// <param name="value">要素に格納する値</param>
        /// --------------------------------------------------------------------------------
        public void Add(byte value)
        {
            // Numbers are stored as their ToString text with the quote flag off, so they are
            // written out as JSON numbers.
            this._data.Add(value.ToString());
            this._quates.Add(false);
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// 要素の追加
        /// </summary>
        /// <param name="value">要素に格納する値</param>
        /// --------------------------------------------------------------------------------
        public void Add(int value)
        {
            this._data.Add(value.ToString());
            this._quates.Add(false);
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// 要素の追加
        /// </summary>
        /// <param name="value">要素に格納する値</param>
        /// --------------------------------------------------------------------------------
        public void Add(long value)
        {
            this._data.Add(value.ToString());
            this._quates.Add(false);
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// 要素の追加
        /// </summary>
        /// <param name="value">要素に格納する値</param>
        /// --------------------------------------------------------------------------------
        public void Add(decimal value)
        {
            // The invariant culture is used so the decimal separator is always a period,
            // whatever the current culture is.
            this._data.Add(value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            this._quates.Add(false);
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// 要素の追加
        /// </summary>
        /// <param name="value">要素に格納する値</param>
        /// --------------------------------------------------------------------------------
        public void Add(string value)
        {
            // A string is stored raw and flagged for quoting, and escaping waits until ToString. A
            // null string is kept as null, and because ToString checks for null before it checks
            // the flag, it is written as the bare null literal rather than as a quoted string.
            this._data.Add(value);
            this._quates.Add(true);
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// 要素の追加
        /// </summary>
        /// <param name="value">要素に格納する値</param>
        /// --------------------------------------------------------------------------------
        public void Add(Color value)
        {
            // ValueConverter writes the red, green and blue channels as lowercase two-digit hex
            // and drops the alpha channel, so R=255, G=0, B=16 gives #ff0010, which is then quoted
            // as a JSON string.
            this._data.Add(ValueConverter.ValueToString(value));
            this._quates.Add(true);
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// 要素の追加
        /// </summary>
        /// <param name="value">要素に格納する値</param>
        /// --------------------------------------------------------------------------------
        public void Add(System.Windows.Media.Color value)
        {
            // The WPF color is converted the same way as the System.Drawing one, into a quoted
            // #rrggbb string that ignores alpha.
            this._data.Add(ValueConverter.ValueToString(value));
            this._quates.Add(true);
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// 要素の追加
        /// </summary>
        /// <param name="value">要素に格納する値</param>
        /// --------------------------------------------------------------------------------
        public void Add(object value)
        {
            // A null reference is sent to AddNull so it becomes the null literal instead of
            // throwing when ToString is called on it.
            if (value == null)
            {
                //  nullを追加
                AddNull();
                return;
            }
            // Any other object adds its ToString text unquoted and unescaped, so it appears in the
            // output exactly as returned.
            this._data.Add(value.ToString());
            this._quates.Add(false);
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// null値の追加
        /// </summary>
        /// --------------------------------------------------------------------------------
        public void AddNull()
        {
            // Null is stored in _data itself, and the false flag only keeps both lists the same
            // length, since ToString tests for null first.
            this._data.Add(null);
            this._quates.Add(false);
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// 一括要素の追加
        /// </summary>
        /// <param name="values">要素に格納する値</param>
        /// --------------------------------------------------------------------------------
        public void AddRange(bool[] values)
        {
            // Each element goes through the matching single-value Add, so the result equals
            // calling Add in a loop; a null array makes foreach throw NullReferenceException
            // before anything is added.
            foreach (var value in values)
            {
                this.Add(value);
            }
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// 一括要素の追加
        /// </summary>
        /// <param name="values">要素に格納する値</param>
        /// --------------------------------------------------------------------------------
        public void AddRange(byte[] values)
        {
            foreach (var value in values)
            {
                this.Add(value);
            }
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// 一括要素の追加
        /// </summary>
        /// <param name="values">要素に格納する値</param>
        /// --------------------------------------------------------------------------------
        public void AddRange(int[] values)
        {
            foreach (var value in values)
            {
                this.Add(value);
            }
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// 一括要素の追加
        /// </summary>
        /// <param name="values">要素に格納する値</param>
        /// --------------------------------------------------------------------------------
        public void AddRange(long[] values)
        {
            foreach (var value in values)
            {
                this.Add(value);
            }
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// 一括要素の追加
        /// </summary>
        /// <param name="values">要素に格納する値</param>
        /// --------------------------------------------------------------------------------
        public void AddRange(decimal[] values)
        {
            foreach (var value in values)
            {
                this.Add(value);
            }
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// 一括要素の追加
        /// </summary>
        /// <param name="values">要素に格納する値</param>
        /// --------------------------------------------------------------------------------
        public void AddRange(string[] values)
        {
            foreach (var value in values)
            {
                this.Add(value);
            }
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// 一括要素の追加
        /// </summary>
        /// <param name="values">要素に格納する値</param>
        /// --------------------------------------------------------------------------------
        public void AddRange(Color[] values)
        {
            // This overload repeats the Add(Color) logic inline instead of calling it, and the
            // stored text and quote flag are the same.
            foreach (var value in values)
            {
                this._data.Add(ValueConverter.ValueToString(value));
                this._quates.Add(true);
            }
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// 一括要素の追加
        /// </summary>
        /// <param name="values">要素に格納する値</param>
        /// --------------------------------------------------------------------------------
        public void AddRange(object[] values)
        {
            // Each element goes through Add(object), so a null element is written as null.
            foreach (var value in values)
            {
                this.Add(value);
            }
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// 要素数
        /// </summary>
        /// <returns>要素数</returns>
        /// --------------------------------------------------------------------------------
        public int Count
        {
            // Null entries are counted too, since each one takes a slot in _data.
            get { return this._data.Count; }
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// 要素のプロパティ
        /// </summary>
        /// <param name="index">要素のインデックス</param>
        /// <returns>配列要素の値</returns>
        /// --------------------------------------------------------------------------------
        public string this[int index]
        {
            get
            {
                // Returns the raw stored text before any quoting or escaping, or null for a null
                // entry; an index outside 0 to Count-1 throws ArgumentOutOfRangeException from the
                // list.
                return this._data[index];
            }
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// 要素のクリア
        /// </summary>
        /// --------------------------------------------------------------------------------
        public void Clear()
        {
            // Both lists are cleared together so the pairing between values and quote flags stays
            // intact.
            this._data.Clear();
            this._quates.Clear();
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// Json要素に変換
        /// </summary>
        /// <returns>Json要素に格納された文字列の配列</returns>
        /// --------------------------------------------------------------------------------
        public string[] ToArray()
        {
            // Returns a new array of the raw stored values, without the quotes or escaping that
            // ToString adds.
            return this._data.ToArray();
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// 文字列に変換
        /// </summary>
        /// <returns>シリアライズされた文字列</returns>
        /// --------------------------------------------------------------------------------
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            // Visits every index in insertion order; an empty builder skips the loop and yields
            // [].
            for (int i = 0; i <= (this._data.Count - 1); i++)
            {
                // The separator goes in front of an element whenever something has already been
                // written, which puts ", " between elements and none before the first.
                if (builder.Length > 0)
                {
                    builder.Append(", ");
                }

                //  保持データを取得
                string value = this._data[i];
                if (value == null)
                {
                    //  データがnullの場合は、nullを出力
                    builder.Append("null");
                }
                else if (this._quates[i])
                {
                    //  ダブルクォートで括る要素の場合
                    builder.Append("\"" + this.Escape(value) + "\"");
                }
                else
                {
                    //  ダブルクォートで括らない要素の場合
                    builder.Append(value);
                }
            }
            // Example: Add(1), Add("a") and AddNull() give [1, "a", null], assuming Escape leaves
            // a unchanged.
            return "[" + builder.ToString() + "]";
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// オブジェクトを複製する
        /// </summary>
        /// <returns>自分自身の複製</returns>
        /// --------------------------------------------------------------------------------
        private object CloneObject()
        {
            // MemberwiseClone copies any subclass fields shallowly; the two lists are then
            // replaced with fresh copies, so adding to or clearing the clone leaves the original
            // untouched.
            var obj = MemberwiseClone() as BaseArrayBuilder;
            obj._data = new List<string>(this._data);
            obj._quates = new List<bool>(this._quates);
            return obj;
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// オブジェクトを複製する
        /// </summary>
        /// <returns>自分自身の複製</returns>
        /// --------------------------------------------------------------------------------
        object ICloneable.Clone()
        {
            // The explicit ICloneable member and the typed public Clone share this one
            // implementation.
            return this.CloneObject();
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// オブジェクトを複製する
        /// </summary>
        /// <returns>自分自身の複製</returns>
        /// --------------------------------------------------------------------------------
        public BaseArrayBuilder Clone()
        {
            return (BaseArrayBuilder)this.CloneObject();
        }

        /// シリアライズ対象データ (値を格納するか否か：ダブルクォートの要否)
        protected List<bool> _quates = new List<bool>();

        /// シリアライズ対象データ
        protected List<string> _data = new List<string>();
    }
}
