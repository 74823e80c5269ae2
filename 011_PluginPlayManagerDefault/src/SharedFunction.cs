namespace Plugin.PlayManager.Default
{
    /// <summary>
    /// 共有メソッド集
    /// </summary>
    internal class SharedFunction : IXTERIX.Common.SharedFunction
    {
    }
}
