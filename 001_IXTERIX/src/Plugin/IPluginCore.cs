using IXTERIX.Util;

namespace IXTERIX.Plugin
{
    /// <summary>
    /// 플러그인 공통 정보 인터페이스
    /// </summary>
    public interface IPluginCore
    {
        /// <summary>
        /// 플러그인 어셈블리 정보
        /// </summary>
        AssemblyInfo AssemblyInfo { get; }

        /// <summary>
        /// 플러그인 식별자
        /// </summary>
        int Id { get; }

        /// <summary>
        /// 아이콘
        /// </summary>
        string Icon { get; set; }

        /// <summary>
        /// 정렬 순서
        /// </summary>
        int SortOrder { get; }
    }
}
