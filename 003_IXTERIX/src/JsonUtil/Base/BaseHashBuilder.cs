using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;

namespace IXTERIX.JsonUtil.Base
{

    /// <summary>
    /// Each key has a matching entry in _data and _quates, kept in step by every Add and by Clear.
    /// Output order follows the dictionary's enumeration.
    /// </summary>
    public abstract class BaseHashBuilder
    {
        /// <summary>
        /// 值域字典
        /// </summary>
        protected Dictionary<string, string> _data = new Dictionary<string, string>();

        /// <summary>
        /// 值域是否需要引号分割的哈希表
        /// </summary>
        protected Dictionary<string, bool> _quates = new Dictionary<string, bool>();

        /// <summary>
        /// 将值转义
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        protected abstract string Escape(string s);

        /// <summary>
        /// Key 分隔符
        /// </summary>
        private string _keyQuateString = "";

        /// <summary>
        /// key分隔符
        /// </summary>
        protected string KeyQuateString
        {
            get { return _keyQuateString; }
            set
            {
                // Null is stored as an empty string so that ToString never formats a null
                // delimiter.
                if (value != null)
                    _keyQuateString = value;
                else
                    _keyQuateString = "";
            }
        }

        /// <summary>
        /// 添加布尔值项
        /// </summary>
        /// <param name="key">名称</param>
        /// <param name="value">true/false</param>
        public void Add(string key, bool value)
        {
            // Adding a key twice throws from Dictionary.Add on _data before _quates is touched, so
            // the two dictionaries stay in step.
            _data.Add(key, JsonUtil.Base.ValueConverter.ValueToString(value));
            _quates.Add(key, false);
        }

        /// <summary>
        /// 添加单字节类型数据
        /// </summary>
        /// <param name="key">名称</param>
        /// <param name="value">底层数值</param>
        public void Add(string key, byte value)
        {
            _data.Add(key, value.ToString());
            _quates.Add(key, false);
        }

        /// <summary>
        /// 添加32位整数
        /// </summary>
        /// <param name="key">名称</param>
        /// <param name="value">整数值</param>
        public void Add(string key, int value)
        {
            _data.Add(key, value.ToString());
            _quates.Add(key, false);
        }

        /// <summary>
        /// 添加64位整数
        /// </summary>
        /// <param name="key">名称</param>
        /// <param name="value">整数</param>
        public void Add(string key, long value)
        {
            _data.Add(key, value.ToString());
            _quates.Add(key, false);
        }

        /// <summary>
        /// 添加小数
        /// </summary>
        /// <param name="key">名称</param>
        /// <param name="value">小数值</param>
        public void Add(string key, decimal value)
        {
            _data.Add(key, value.ToString(CultureInfo.InvariantCulture));
            _quates.Add(key, false);
        }

        /// <summary>
        /// 添加字符串
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Add(string key, string value)
        {
            // A null string is kept as null and later written as the JSON literal null, not as an
            // empty quoted string.
            _data.Add(key, value);
            _quates.Add(key, true);
        }

        /// <summary>
        /// 添加颜色
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Add(string key, Color value)
        {
            _data.Add(key, ValueConverter.ValueToString(value));
            _quates.Add(key, true);
        }

        /// <summary>
        /// 添加数组
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Add(string key, BaseArrayBuilder value)
        {
            // A null nested builder becomes an empty array rather than null.
            if (value == null)
                _data.Add(key, "[]");
            else
                _data.Add(key, value.ToString());
            _quates.Add(key, false);
        }

        /// <summary>
        /// 添加Hash表
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Add(string key, BaseHashBuilder value)
        {
            if (value == null)
                _data.Add(key, "{}");
            else
                _data.Add(key, value.ToString());
            _quates.Add(key, false);
        }

        /// <summary>
        /// 合并dictionary
        /// </summary>
        /// <param name="dic"></param>
        public void AddRange(Dictionary<string, string> dic)
        {
            // Each pair goes through the string overload, so the values are quoted and escaped; a
            // key already present throws partway through, leaving the earlier pairs added.
            foreach (var kvp in dic)
                this.Add(kvp.Key, kvp.Value);
        }

        /// <summary>
        /// 合并dictionary
        /// </summary>
        /// <param name="dic"></param>
        public void AddRange(Dictionary<string, int> dic)
        {
            foreach (var kvp in dic)
                this.Add(kvp.Key, kvp.Value);
        }

        /// <summary>
        /// 键值对个数
        /// </summary>
        public int Count
        {
            get { return _data.Count; }
        }

        /// <summary>
        /// 根据Key取Value
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string this[string key]
        {
            get
            {
                // Throws KeyNotFoundException for an unknown key. The value is the stored text,
                // before escaping.
                return _data[key];
            }
        }

        /// <summary>
        /// 转换成json字符串
        /// </summary>
        /// <returns>json格式字符串</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (var value in _data)
            {
                if (sb.Length > 0)
                    sb.Append(", ");

                // 是否为null值
                if (value.Value == null)
                {
                    sb.AppendFormat("{0}{1}{0}:null", _keyQuateString, value.Key);
                }
                else
                {
                    // 是否需要引号
                    if (_quates[value.Key])
                    {
                        // Only quoted values pass through Escape; keys and unquoted values are
                        // written as they are, so a key holding a quote or backslash yields
                        // invalid JSON.
                        sb.AppendFormat("{0}{1}{0}:\"{2}\"", _keyQuateString, value.Key, Escape(value.Value));
                    }
                    else
                    {
                        // Nested builder output and numbers are inserted raw; decimals are
                        // stored using the invariant culture, so 1.5 is written as 1.5.
                        sb.AppendFormat("{0}{1}{0}:{2}", _keyQuateString, value.Key, value.Value);
                    }

                }

            }
            return "{" + sb.ToString() + "}";
        }

        /// <summary>
        /// 清除所有项
        /// </summary>
        public void Clear()
        {
            this._data.Clear();
            this._quates.Clear();
        }
    }
}
