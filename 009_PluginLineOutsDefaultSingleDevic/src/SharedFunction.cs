using AIM.Core.Interface;
using AIM.Presentation;
using AIM.Presentation.Extensions;
using AIM.Presentation.Dialogs;

using IXTERIX.Common;
using IXTERIX.Device;
using IXTERIX.Events;
using IXTERIX.Presentation;
using IXTERIX.Presentation.Interface;
using IXTERIX.Settings.Interface;
using IXTERIX.Wpf.Util;
using IXTERIX.Extensions.WpfUI;
using IXTERIX.Settings;

namespace Plugin.LineOuts.DefaultSingleDevice
{
    /// <summary>
    /// Adds nothing to the base class; exists so this plug-in has its own type.
    /// </summary>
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
