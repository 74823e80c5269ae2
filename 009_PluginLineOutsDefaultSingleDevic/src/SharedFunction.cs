
/*
 * Plugin-local subclass of the common SharedFunction that adds no members; its constructor only
 * calls the base one.
 */
using IXTERIX.Common;
using IXTERIX.Events;
using IXTERIX.Settings;

namespace Plugin.LineOuts.DefaultSingleDevice
{
    internal class SharedFunction : IXTERIX.Common.SharedFunction
    {



        #region Constructors

        public SharedFunction()
            : base()
        {

        }
        #endregion Constructors



    }
}
