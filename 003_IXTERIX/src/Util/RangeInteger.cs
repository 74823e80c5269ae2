namespace IXTERIX.Util
{
    /// <summary>
    /// 最小値・最大値の範囲に収まる整数値
    /// </summary>
    public class RangeInteger
    {
        private int _value;

        public RangeInteger(int min, int max, int @default)
        {
            Min = min;
            Max = max;
            Default = @default;
            Value = @default;
        }

        public int Min { get; private set; }
        public int Max { get; private set; }
        public int Default { get; private set; }

        /// <summary>
        /// 値。範囲外の値は最小値または最大値に丸められます。
        /// </summary>
        public int Value
        {
            get { return _value; }
            set { _value = value < Min ? Min : (value > Max ? Max : value); }
        }

        public bool IsInRange(int value)
        {
            return Min <= value && value <= Max;
        }
    }
}
