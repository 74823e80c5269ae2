using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using IXTERIX.Broadcasting;
using IXTERIX.Broadcasting.Library.Base;
using BC = IXTERIX.Broadcasting;
using SC = IXTERIX.Scripting;
using IXTERIX.Scheduling;
using IXTERIX.Events;

namespace IXTERIX.Plugin
{
    /// <summary>
    /// 방송프로그램의 공용형식과 AIM 프로그램 내부 정보들을 노출시키는 인터페이스
    /// </summary>
    public interface ITouchPluginHost
    {
        /// <summary>
        /// 플러그인이 컨트롤을 메인 방송 스크린에 배치하고자할때 사용
        /// 하나의 방송 객체(이벤트스, 채팅, 스케줄)는 여러개의 플러그인이 등록할 수 있으며, 메인 스크린에는 방송 객체에 등록된 순서대로 표시한다.
        /// 동일한 순서로 표시되는 플러그인이 복수로 등록된 경우 오름차순 정렬된 비순환 연결 리스트 구조로서 마지막에 등록된 위치에 추가한다.
        /// </summary>
        /// <param name="plugin">요청하는 플러그인</param>
        /// <param name="block">요청하는 컨트롤</param>
        /// <param name="title">방송객체의 제목으로 사용될 제목</param>
        /// <param name="imageKey">XamlParts.Images에 등록되어 있는 이미지</param>
        /// <param name="sortnum">표시될 순서. 기본으로 이벤트스는 1~10을 사용하며, 채팅은 31~40, 스케줄은 51~60, MPI는 81~90을 사용한다.</param>
        /// <returns>등록 성공여부</returns>
        bool RegisterMain(ITouchPlugin plugin, FrameworkElement block, string title, string imageKey, int sortnum);

        /// <summary>
        /// 설정 탭에 플러그인의 설정정보를 호출하는 탭을 등록하고자 할때 사용
        /// </summary>
        bool RegisterSetting(ITouchPlugin plugin, string title, Action callbackOnSelect, FrameworkElement block);

        /// <param name="plugin">요청하는 플러그인</param>
        /// <param name="girdKey">3: 메인, 5:스케줄, 10:mpi, 11:엔터테인먼트</param>
        bool Register(ITouchPlugin plugin, string girdKey, FrameworkElement block);

        /// <summary>
        /// Counterpart of Register for the same plugin, gridKey and block; the returned flag
        /// reports whether the host accepted the request, as with the other registration calls.
        /// </summary>
        bool ShowRegisterd(ITouchPlugin plugin, string girdKey, FrameworkElement block);

        /// <summary>
        /// The plugin argument identifies the sender, and target selects the receiver by its int
        /// key. Receivers are reached through ITouchPlugin.OnInterPluginMessageRecieved, which gets
        /// the same message, data and results list, so replies are added to results rather than
        /// returned.
        /// </summary>
        bool SendInterPluginMessage(ITouchPlugin plugin, int target, int message, object data, List<object> results);

        /// <summary>
        /// 플러그인에서 사용할 XamlParts의 인스턴스에 접근. XamlParts는 사용자 인터페이스의 단편
        /// </summary>
        XamlParts XamlParts { get; }

        /// <summary>
        /// 스크립트 소스(script.json 컨트롤로 메모리에 로드된 스크립트들)
        /// </summary>
        IScriptSource ScriptSource { get; }

        /// <summary>
        /// 터치네이터모드 종료
        /// </summary>
        void ExitAppAsync();

        /// <summary>
        /// These members mirror IBroadcastPluginHost so a touch plugin can query playback the same
        /// way. A line index passed to IsNowPlaying, GetCurrent or GetNowPlaying is meant to come
        /// from the indexes returned here.
        /// </summary>
        int[] GetNowPlayingLineIndexes();
        bool IsNowPlaying(int lineIndex);
        /// <summary>
        /// GetCurrent and GetNowPlaying both return arrays of ScriptPlayInfo for one line, because
        /// a line can hold more than one play entry at a time.
        /// </summary>
        ScriptPlayInfo[] GetCurrent(int lineIndex);
        ScriptPlayInfo[] GetNowPlaying(int lineIndex);
        /// <summary>
        /// Raised by the host, not by plugins. A plugin that subscribes should unsubscribe in
        /// ITouchPlugin.Release, or the host keeps the plugin reachable through the handler.
        /// </summary>
        event EventHandler<NowPlayingEventArgs> NowPlayingChanged;

        /// <summary>
        /// Separate from NowPlayingChanged, so a handler that needs both play-state and script
        /// changes must subscribe to each event.
        /// </summary>
        event EventHandler<NowPlayingEventArgs> NowPlayScriptChanged;

        /// <summary>
        /// 스크립트 재생 관리자 화면 요청 메서드
        /// </summary>
        /// <param name="scripts">수정하고자하는 스크립트들, 복수 등록시 헤더의 타이틀은 첫번째 스크립트가 사용됨.</param>
        /// <param name="business">스크립트 실행 정보의 방송객체</param>
        /// <param name="sourceGuid">스크립트를 실행한 주체의 고유키</param>
        /// <param name="panel">화면을 표시할 컨트롤, 상위에 다른 컨트롤이 표시되어 있으면 숨기고 현재 컨트롤을 표시, 해제시 이전 컨트롤을 표시한다.</param>
        /// <param name="changedCallback">스크립트 실행 정보가 변경되면 수신하는 델리게이트</param>
        void ShowPlayManager(SC.Script[] scripts, Business business, Guid sourceGuid, ContentControl panel, Action<Business> changedCallback);
        /// <summary>
        /// 스크립트 재생 관리자 화면 요청 메서드
        /// </summary>
        /// <param name="scripts">수정하고자하는 스크립트들, 복수 등록시 헤더의 타이틀은 첫번째 스크립트가 사용됨.</param>
        /// <param name="business">스크립트 실행 정보의 방송객체</param>
        /// <param name="sourceGuid">스크립트를 실행한 주체의 고유키</param>
        /// <param name="userData">사용자 정의 변수 묶음 list</param>
        /// <param name="panel">화면을 표시할 컨트롤, 상위에 다른 컨트롤이 표시되어 있으면 숨기고 현재 컨트롤을 표시, 해제시 이전 컨트롤을 표시한다.</param>
        /// <param name="changedCallback">스크립트 실행 정보가 변경되면 수신하는 델리게이트</param>
        void ShowPlayManager(SC.Script[] scripts, Business business, Guid sourceGuid, Dictionary<string, object> userData, ContentControl panel, Action<Business> changedCallback);

        /// <summary>
        /// 변수값 변환을 요청하는 메서드
        /// </summary>
        /// <param name="business">속해있는 방송객체</param>
        /// <param name="varp">정보를 가짐 변수</param>
        /// <returns>성공 여부</returns>
        bool ConvertVariable(Business business, SC.VariablePrompt varp);

        /// <summary>
        /// 조건절 체크 적용 요청
        /// </summary>
        /// <param name="business">속해있는 방송객체</param>
        /// <param name="condition">조건</param>
        /// <param name="result">조건절의 실행가능 여부</param>
        /// <returns>성공 여부</returns>
        bool ApplyCondition(Business business, SC.Condition condition, out bool result);

        /// <summary>
        /// 검색결과의 다중선택을 스크립트 실행 컨트롤에 변경을 요청하는 메서드
        /// </summary>
        void ChangeMultiPlayMode(bool mode);

        /// <summary>
        /// 검색결과의 다중선택을 스크립트 실행 컨트롤에 삭제을 요청하는 메서드
        /// </summary>
        /// <param name="scripts">실행 정보 객체</param>        
        /// <param name="panel">화면을 표시할 컨트롤</param>
        void DelScriptPlayManager(SC.Script[] scripts, ContentControl panel);

        /// <summary>
        /// 스크립트 실행 컨트롤에 스크립트 단축키를 전달하는 메서드 
        /// </summary>
        /// <param name="keys">스크립트 명령어 단축키</param>
        void SetScriptButtonKeys(string[] keys);

        /// <summary>
        /// 스크립트 스케쥴 재생 요청 메서드
        /// </summary>
        /// <param name="script">스크립트</param>
        /// <param name="business">스크립트 실행 정보의 방송객체</param>
        /// <param name="repeat">반복 횟수</param>
        /// <param name="interval">반복 주기</param>
        /// <param name="langs">동출력시 사용될 언어 코드의 배열, 객체에 없는 언어는 출력시 언어 기본 순서중에 출력된다.</param>
        void SchedulePlay(SC.Script script, Business business, int repeat, int interval, string[] langs);

        /// <summary>
        /// 스케줄 온에서는 대기목록 등에서 진짜 스케줄을 그리거나 수정, 삭제 할 수 없도록 해야함.
        /// </summary>
        void ChangeScheduleON(bool status);

        /// <summary>
        /// 스케쥴 재생 중지 요청 메서드
        /// </summary>
        void ScheduleStop();

        /// <summary>
        /// 키에 해당하는 스크립트 객체 가져오기
        /// </summary>
        /// <param name="scriptKey">스크립트 유니크 키</param>
        void GetScript(string scriptKey, Action<SC.Script, Business> callback);

        /// <summary>
        /// 변수 검색 요청 메서드
        /// </summary>
        void GetVariables(SC.Script script, string variableKey, Business business, Action<List<Dictionary<string, string>>, string> callback);

        /// <summary>
        /// 변수 선택 요청 메서드
        /// </summary>
        void SelectVariable(SC.Script script, string variableKey, string paramKey, Business business, Action<SC.Script, Business> changedCallback);

        /// <summary>
        /// 변수값 플러그인을 통해 수정 요청 메서드
        /// </summary>
        void ModifyTime(SC.Script script, string variableKey, DateTime dtValue, Business business, Action<SC.Script, Business> changedCallback);

        /// <summary>
        /// 스크립트 재생 컨트톨의 언어 설장 정보 가져오기
        /// </summary>
        void GetPlayManagerLangSetting(Action<Dictionary<string, string>> callback);

        /// <summary>
        /// 방송 실행 체크시의 처리 요청 메서드
        /// </summary>
        void ScheduleModeIsEnabledChange(bool status);

        /// <summary>
        /// 스케쥴 임포트
        /// </summary>
        /// <param name="callback">실행할 스크립트가 포함되어있는 파일경로</param>
        void ScheduleImportSelect(Action<string> callback);

        /// <summary>
        /// 방송 실행 정보에 등록된 스크립트가 가지고있는 전체 변수 형태와 변수값 리스트를 찾는 메서드
        /// </summary>
        /// <param name="callback">key : 변수타입 문자열, value : 변수값 목록</param>
        void GetAllVariables(Action<Dictionary<string, List<string>>> callback);

        /// <summary>
        /// 스케쥴 임포트 완료
        /// </summary>
        void ImportFinishedClose();

        /// <summary>
        /// 스케쥴 이름 수정
        /// </summary>
        /// <param name="name">0: 수정안된 기존 이름, 1: 수정할 이름</param>
        /// <param name="callback">Key: 리턴 테이블 명, Value: 리턴 명</param>
        void ScheduleNameEdit(string[] name, Action<Dictionary<string, string>> callback);

        /// <summary>
        /// 스케쥴 보정 값 설정
        /// </summary>
        /// <param name="list">Key: 테이블 명, Value: 리턴 명</param>
        void ScheduleOffsetEdit(Dictionary<string, string> list, Action<Dictionary<string, string>> callback);

        /// <summary>
        /// Has no parameters and no result, so a plugin cannot learn from this call whether the
        /// schedule tab was actually shown.
        /// </summary>
        void SelectScheduleTab();

        /// <summary>
        /// 스케줄 실행 여부
        /// </summary>
        void ChangeScheduleOperation(bool status);

        /// <summary>
        /// 터치프로그램 임포트 상태 전달
        /// </summary>
        void NotifyImportStatus(bool status);
    }
}
