using System.Collections.Generic;

namespace IXTERIX.Plugin
{
    /// <summary>
    /// 터치프로그램의 확장 플러그인 인터페이스
    /// </summary>
    public interface ITouchPlugin : IPluginCore
    {
        /// <summary>
        /// 해제시 호출, dispose 패턴처럼 사용함
        /// </summary>
        void Release(ITouchPluginHost host);
        /// <summary>
        /// 모든 확장 플러그인이 로드될 때 (객체가 생성되고) 난 후에 호출된다.
        /// </summary>
        void Initialize();

        /// <summary>
        /// 메시지 수신 되면 호출 인터페이스
        /// </summary>
        bool OnInterPluginMessageRecieved(ITouchPlugin sender, int message, object data, List<object> results);
    }
}
