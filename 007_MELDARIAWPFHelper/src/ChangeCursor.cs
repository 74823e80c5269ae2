/*
 * Swaps the mouse override cursor for the lifetime of an object: the constructor saves the current
 * override and installs the new one, and Dispose puts the saved one back.
 */
using System;
using System.Windows.Input;

namespace MELDARIA.WPFHelper
{
    public class ChangeCursor : IDisposable
    {
        Cursor m_backup;
        public ChangeCursor(Cursor newCursor)
        {
            try
            {
                m_backup = Mouse.OverrideCursor;
                Mouse.OverrideCursor = newCursor;
            }
            catch (Exception e)
            {
                LoggingHelper.ErrorLog(e);
                throw e;
            }
        }
        #region IDisposable 멤버

        public void Dispose()
        {
            Mouse.OverrideCursor = m_backup;
        }

        #endregion
    }
}
