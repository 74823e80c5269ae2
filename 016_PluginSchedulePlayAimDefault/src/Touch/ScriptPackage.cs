/*
 * Holds the pieces handed along with a script: the script, its business object, a source GUID,
 * user data and a callback that takes a business object. The constructor stores each argument
 * unchanged in a public field.
 */
using System;
using System.Collections.Generic;
using IXTERIX.Broadcasting;
using IXTERIX.Scripting;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    public class ScriptPackage
    {
        public Script _script;
        public Business _business;
        public Guid _sourceGuid;
        public Dictionary<string, object> _userData;
        public Action<Business> _changedCallback;

        public ScriptPackage(Script script, Business business, Guid sourceGuid, Dictionary<string, object> userData, Action<Business> changedCallback)
        {
            _script = script;
            _business = business;
            _sourceGuid = sourceGuid;
            _userData = userData;
            _changedCallback = changedCallback;
        }
    }
}
