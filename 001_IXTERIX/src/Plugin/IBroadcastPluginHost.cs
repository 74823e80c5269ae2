using System.Collections.Generic;
using System.Windows.Controls;
using IXTERIX.Broadcasting;
using IXTERIX.Broadcasting.Library.Base;
using System;
using BC = IXTERIX.Broadcasting;
using IXTERIX.Events;

namespace IXTERIX.Plugin
{
    /// <summary>
    /// 방송프로그램의 공용형식과 AIM 프로그램 내부 정보들을 노출시키는 인터페이스
    /// </summary>
    public interface IBroadcastPluginHost
    {
        /// <summary>
        /// 플러그인에서 사용할 XamlParts의 인스턴스에 접근. XamlParts는 사용자 인터페이스의 단편
        /// </summary>
        XamlParts XamlParts { get; }

        /// <summary>
        /// UI 등록
        /// </summary>
        void RegisterUi(IBroadcastPlugin plugin, ContentControl[] controls);

        /// <summary>
        /// 다른 플러그인에서 메시지 전달
        /// </summary>
        /// <param name="sender">보낸 플러그인</param>
        bool SendInterPluginMessage(IBroadcastPlugin sender, int target, int message, object data, List<object> results);
        /// <summary>
        /// 플러그인 발생 이벤트
        /// </summary>
        event EventHandler<NowPlayingEventArgs> NowPlayingChanged;

        /// <summary>
        /// 플러그인 발생 이벤트
        /// </summary>
        event EventHandler<NowPlayingEventArgs> NowPlayScriptChanged;

        /// <summary>
        /// 재생 세션 종료
        /// </summary>
        event EventHandler<ScriptPlayEventArgs> ScriptPlaySessionEnd;

        /// <summary>
        /// 지정한 라인 인덱스의 현재 재생 정보 얻기
        /// </summary>
        ScriptPlayInfo[] GetCurrent(int lineIndex);

        /// <summary>
        /// 지정한 라인에서 진행중인 재생정보 구조체 얻기
        /// </summary>
        ScriptPlayInfo[] GetNowPlaying(int lineIndex);

        /// <summary>
        /// 현재 재생중인 라인 인덱스들 구조체
        /// </summary>
        int[] GetNowPlayingLineIndexes();

        /// <summary>
        /// 재생중인지 확인
        /// </summary>
        bool IsNowPlaying(int lineIndex);
    }
}
