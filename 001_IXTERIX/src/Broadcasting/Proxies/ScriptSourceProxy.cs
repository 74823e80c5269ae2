/*
 * Exposes a ScriptSyncerClient as an IScriptSource: the constructor captures its ContainsKey, Get
 * and GetList as delegates and re-raises its ScriptChanged event with this proxy as sender and
 * EventArgs.Empty as arguments.
 */
using System;
using System.Collections.Generic;
using IXTERIX.Scripting;

namespace IXTERIX.Broadcasting.Proxies {
	public class ScriptSourceProxy : IScriptSource {
       
		public event EventHandler ScriptChanged;
        
        private Func<string, bool> _funcContainsKey;
		private Func<string, Script> _funcGet;
		private Func<List<Script>> _funcGetList;

        /// <summary>
        /// A null scriptSyncer throws here; because method groups always yield non-null delegates,
        /// the null fallbacks below never apply to instances built by this constructor.
        /// </summary>
        public ScriptSourceProxy(IXTERIX.Broadcasting.ScriptSyncer.ScriptSyncerClient scriptSyncer) {
			_funcContainsKey = scriptSyncer.ContainsKey;
			_funcGet = scriptSyncer.Get;
			_funcGetList = scriptSyncer.GetList;
			scriptSyncer.ScriptChanged += ScriptSyncer_ScriptChanged;
		}
		private void ScriptSyncer_ScriptChanged(object sender, EventArgs e) {
			if (this.ScriptChanged != null)
				this.ScriptChanged(this, EventArgs.Empty);
		}

        #region IScriptSource Members

        public bool ContainsKey(string key) {
			return _funcContainsKey != null ? _funcContainsKey(key) : false;
		}

		public Script Get(string key) {
			return _funcGet != null ? _funcGet(key) : null;
		}

		public List<Script> GetList() {
			return _funcGetList != null ? _funcGetList() : null;
		}

		#endregion
	}
}
