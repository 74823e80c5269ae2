/*
 * Binds typed delegates to the methods of an engine object found by reflection. Callers can then
 * invoke Load, TextToFile and the other entry points without a compile-time reference to the
 * engine's type. Each delegate type fixes the signature the engine's method must have. The
 * constructor looks up each method by name and binds it to the given instance.
 */
using System;

namespace Plugin.TextSpeech.VoiceText
{
    /// <summary>
    /// VoiceTextエンジンのDelgate
    /// </summary>
    public class VoiceTextEngineDelgate
    {
        public delegate int VtLoadDegate(IntPtr hwnd, int nSpeakerID, string db_path, string licensefile);
        public delegate void VtUnloadDegate(int nSpeakerID);
        public delegate int VtGetTTSInfoDegate(int request,
            string licensefile,
            byte[] value);
        public delegate int VtLoadUserDictDegate(
            int dictidx,
            string filename);
        public delegate int VtUnloadUserDictDegate(
            int dictidx);        
        /// <summary>
        /// tts_text is passed as raw bytes, so the caller decides how the text is encoded.
        /// </summary>
        public delegate int VtTextToFileDegate(
            int fmt,
            byte[] tts_text,
            string filename,
            int nSpeakerID,
            int pitch,
            int speed,
            int volume,
            int pause,
            int dictidx,
            int texttype);
        public delegate void VtSetCommaPauseDegate(int pause, int nSpeakerID);

        /// <summary>
        /// ロード
        /// </summary>
        public VtLoadDegate Load;

        /// <summary>
        /// アンロード
        /// </summary>
        public VtUnloadDegate Unload;

        public VtGetTTSInfoDegate GetTTSInfo;

        public VtLoadUserDictDegate LoadUserDict;

        public VtUnloadUserDictDegate UnloadUserDict;

        public VtTextToFileDegate TextToFile;

        public VtSetCommaPauseDegate SetCommaPause;

        /// <summary>
        /// エンジンからデリゲートを取り出し。
        /// </summary>
        /// <param name="engine"></param>
        public VoiceTextEngineDelgate(object engine)
        {
            // engine must not be null, because calling GetType on null throws
            // NullReferenceException.
            Type engineType = engine.GetType();
            // GetMethod throws AmbiguousMatchException if the engine has overloads of the name.
            // CreateDelegate throws if the method is missing or its signature does not fit the
            // delegate, so construction fails instead of leaving a field null.
            this.Load = (VtLoadDegate)Delegate.CreateDelegate(typeof(VtLoadDegate), engine, engineType.GetMethod("Load"));
            this.Unload = (VtUnloadDegate)Delegate.CreateDelegate(typeof(VtUnloadDegate), engine, engineType.GetMethod("Unload"));
            this.GetTTSInfo = (VtGetTTSInfoDegate)Delegate.CreateDelegate(typeof(VtGetTTSInfoDegate), engine, engineType.GetMethod("GetTTSInfo"));
            this.LoadUserDict = (VtLoadUserDictDegate)Delegate.CreateDelegate(typeof(VtLoadUserDictDegate), engine, engineType.GetMethod("LoadUserDict"));
            this.UnloadUserDict = (VtUnloadUserDictDegate)Delegate.CreateDelegate(typeof(VtUnloadUserDictDegate), engine, engineType.GetMethod("UnloadUserDict"));
            this.TextToFile = (VtTextToFileDegate)Delegate.CreateDelegate(typeof(VtTextToFileDegate), engine, engineType.GetMethod("TextToFile"));
            this.SetCommaPause = (VtSetCommaPauseDegate)Delegate.CreateDelegate(typeof(VtSetCommaPauseDegate), engine, engineType.GetMethod("SetCommaPause"));
        }
    }
}
