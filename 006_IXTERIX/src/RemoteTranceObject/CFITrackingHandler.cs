/*
 * Implements the .NET Remoting tracking handler interface with empty bodies, so notifications for
 * marshaled, unmarshaled and disconnected objects are received and ignored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Runtime.Remoting.Services;
using System.Runtime.Remoting;

namespace RemoteTranceObject
{
    public class CFITrackingHandler : ITrackingHandler
    {
        #region ITrackingHandler メンバ

        public void MarshaledObject(object obj, ObjRef or)
        {
        }

        public void UnmarshaledObject(object obj, ObjRef or)
        {
        }

        public void DisconnectedObject(object obj)
        {
        }

        #endregion
    }
}
