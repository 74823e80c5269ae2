/*
 * Passes commands and data to the process that hosts this MarshalByRefObject: a caller holding a
 * remoting proxy invokes one of the Trance methods, which wraps the arguments in a
 * ClassFileInfoEventArg and raises OnTrance on the object itself. Each method does nothing when no
 * handler is subscribed. Each constructor of the event argument fills only its own pair of fields,
 * and Command tells the receiver how to read them. Returning null from InitializeLifetimeService
 * keeps the object from being released by lease timeout.
 */
using System;

namespace RemoteTranceObject
{
    public class ClassFileInfo : MarshalByRefObject
    {

        /// <summary>
        /// Fields not set by the chosen constructor keep their defaults: Command and Value stay 0,
        /// Message stays empty and Param stays null.
        /// </summary>
        public class ClassFileInfoEventArg : EventArgs
        {
            /// <summary>
            /// コマンド（CF内で使った、EventArgの複数種類対応用。コマンドで種類を判断して解析する）
            /// </summary>
            private int m_command;
            public int Command
            {
                get { return m_command; }
                set { m_command = value; }
            }
            /// <summary>
            /// int引数一つのイベント
            /// </summary>
            private int m_value;
            public int Value
            {
                get { return m_value; }
                set { m_value = value; }
            }
            /// <summary>
            /// 文字列引数一つのイベント
            /// </summary>
            private string m_message = "";
            public string Message
            {
                get { return m_message; }
                set { m_message = value; }
            }
            /// <summary>
            /// バイト列引数（BinaryFormatterで直列化したオブジェクト）のイベント
            /// </summary>
            private byte[] m_param;
            public byte[] Param
            {
                get { return m_param; }
                set { m_param = value; }
            }
            public ClassFileInfoEventArg(int command, byte[] param)
            {
                this.m_command = command;
                this.m_param = param;
            }
            /// <summary>
            /// Command is left at 0, the same value as Command.None.
            /// </summary>
            public ClassFileInfoEventArg(string message, byte[] param)
            {
                this.m_message = message;
                this.m_param = param;
            }
            public ClassFileInfoEventArg(int command, string message)
            {
                this.m_command = command;
                this.m_message = message;
            }
            public ClassFileInfoEventArg(int command, int value)
            {
                this.m_command = command;
                this.m_value = value;
            }
        }

        /// <summary>
        /// 放送プログラムとUIの間のコマンド
        /// </summary>
        public enum Command
        {
            None = 0,
            HelloWorld = 1,
            MessageBoxReady = 2,
            MessageBoxKokoniIruyo = 3,
            MessageBoxIkiteruyo = 4,
            MessageBoxTouchUiNyukoutei = 5,
            MessageBoxTouchUiNonyukoutei = 6,
            Shown = 7,
            Hidden = 8,
            BeginConvert = 9,
            ConvertProgressed = 10,
            ConvertCompleted = 11,
            Shutdown = 12,
        }

        /// <summary>
        /// Handlers receive only the event argument, with no sender object.
        /// </summary>
        public delegate void CallEventHandler(ClassFileInfoEventArg e);
        public event CallEventHandler OnTrance;

        public void MessageTrance(int command, string message)
        {
            // With no subscriber the call returns without creating an argument.
            if (OnTrance != null)
            {
                OnTrance(new ClassFileInfoEventArg(command, message));
            }
        }

        public void MessageTrance(Command command, string message)
        {
            // Casts to the numeric code, so Command.Shutdown is sent as 12.
            MessageTrance((int)command, message);
        }

        public void ParamTrance(int command)
        {
            // Sends the command with no payload: ParamTrance(9) raises an argument with Command 9
            // and Param null.
            ParamTrance(command, null);
        }

        public void ParamTrance(int command, byte[] param)
        {
            if (OnTrance != null)
            {
                OnTrance(new ClassFileInfoEventArg(command, param));
            }
        }

        public void MessageAndParamTrance(string message, byte[] param)
        {
            if (OnTrance != null)
            {
                OnTrance(new ClassFileInfoEventArg(message, param));
            }
        }

        /// <summary>
        /// For example, ValueTrance(10, 50) raises Command 10, matching ConvertProgressed, with
        /// Value 50.
        /// </summary>
        public void ValueTrance(int command, int value)
        {
            if (OnTrance != null)
            {
                OnTrance(new ClassFileInfoEventArg(command, value));
            }
        }

        /// <summary>
        /// .NET Remoting時に発生する再初期化処理(再初期化を行わない)
        /// </summary>
        public override object InitializeLifetimeService()
        {
            // A null lease means remoting never disconnects this object for inactivity, so proxies
            // stay usable while the hosting process runs.
            return null;
        }
    }
}
