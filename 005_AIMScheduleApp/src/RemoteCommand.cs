/*
 * Defines two numbered command sets for talking to the touch operation program. RemotePlayCommand
 * gives each request its receive number, and RemoteCommand names the messages sent and received by
 * reusing those same numbers. Several RemoteCommand members take one RemotePlayCommand value, so
 * they are equal as enum values and a received number cannot tell them apart.
 */
namespace AIM.ScheduleApp
{
    /// <summary>
    /// 自動放送アプリの要求（_callTable のキー）。値はタッチ操作プログラムの再生管理プラグイン（011）の受付番号です。
    /// </summary>
    public enum RemotePlayCommand
    {
        GETSCRIPTKEYS = 100,
        GETSCRIPTINFO = 101,
        GETVARIABLES = 102,
        SELECTVARIABLE = 103,
        MODIFYTIME = 104,
        PLAYSCRIPT = 105,
        STOPPLAYING = 106,
        GETALLVARIABLES = 107,
        GETBUTTONTITLES = 108,
        GETCOLUMNS = 110,
        TOUCHIACTIVE = 111,
        INTERVALSTATUS = 112,
        MANUALOFF = 113,
        SCHEDULEON = 114,
        SCHEDULEEXIT = 115,
        GETLANGSETTING = 116,
        TOUCHUIREADY = 117,
        HELLOTOUCHUI = 118,
        TOUCHIUIPRESSSTOPBUTTON = 119,
        AUTHORIZESERVICE = 120,
        TOUCHILICENSE = 121,
    }

    /// <summary>
    /// タッチ操作プログラムとの送受信番号。再生管理プラグイン（011）は要求と同じ番号で応答します。
    /// </summary>
    public enum RemoteCommand
    {
        SENDSCRIPTKEYS = RemotePlayCommand.GETSCRIPTKEYS,
        GETSCRIPTINFO = RemotePlayCommand.GETSCRIPTINFO,
        /// <summary>
        /// Both this and GETSCRIPTINFO are 101, so one switch over RemoteCommand cannot hold case
        /// labels for both.
        /// </summary>
        SENDSCRIPTINFO2 = RemotePlayCommand.GETSCRIPTINFO,
        SENDVARIABLES = RemotePlayCommand.GETVARIABLES,
        RECEIVEVARIABLE = RemotePlayCommand.SELECTVARIABLE,
        SENDTIMERESULT = RemotePlayCommand.MODIFYTIME,
        PLAYSCRIPT = RemotePlayCommand.PLAYSCRIPT,
        STOPSCRIPT = RemotePlayCommand.STOPPLAYING,
        GETALLVARIABLES = RemotePlayCommand.GETALLVARIABLES,
        /// <summary>
        /// UPDATECOLUMNS takes 108, the button-titles number, and not 110 like the other column
        /// members.
        /// </summary>
        UPDATECOLUMNS = RemotePlayCommand.GETBUTTONTITLES,
        GETCOLUMNS = RemotePlayCommand.GETCOLUMNS,
        /// <summary>
        /// GETCOLUMNS and SENDCOLUMNS are both 110, because the reply carries the request's number.
        /// </summary>
        SENDCOLUMNS = RemotePlayCommand.GETCOLUMNS,
        SWITCHAIM = RemotePlayCommand.TOUCHIACTIVE,
        SENDINTERVALSTATUS = RemotePlayCommand.INTERVALSTATUS,
        MANUALOFF = RemotePlayCommand.MANUALOFF,
        SWITCHTOUCHUI = RemotePlayCommand.SCHEDULEON,
        GETLANGUAGE = RemotePlayCommand.GETLANGSETTING,
        SENDLANGUAGE = RemotePlayCommand.GETLANGSETTING,
        RECEIVETOUCHUIREADY = RemotePlayCommand.TOUCHUIREADY,
        HELLOTOUCHUI = RemotePlayCommand.HELLOTOUCHUI,
        SENDSTOPSCRIPT = RemotePlayCommand.TOUCHIUIPRESSSTOPBUTTON,
        AUTHORIZESERVICE = RemotePlayCommand.AUTHORIZESERVICE,
        LICENSECHECK = RemotePlayCommand.TOUCHILICENSE,
    }
}
