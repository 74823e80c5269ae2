using System.Windows;

using IXTERIX.Common;

namespace IXTERIX.Wpf
{
    /// <summary>
    ///共通処理スクリプト
    /// </summary>
    /// <remarks>
    /// <para>共通処理内で定義した画面表示内含めた共通処理に対する処理をまとめて掲載しています。</para>
    /// </remarks>
    /// 
    public class SharedFunction : IXTERIX.Common.SharedFunction
    {
    }
}
