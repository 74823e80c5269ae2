/*
 * Exception type that adds no data of its own and passes level, id, message and inner exception
 * straight to BaseException.
 */
using System;
using IXTERIX.Plugin;

namespace IXTERIX.Exceptions {
    public class SoundDeviceException : BaseException {
        public SoundDeviceException(Logs.LogLevel level, int id, string message, Exception inner)
            : base(level, id, message, inner) {
        }
    }
}
