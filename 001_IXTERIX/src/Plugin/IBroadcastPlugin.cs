/*
 * Broadcast plugin: receives its host, prepares, initializes, activates and closes, and handles
 * messages from other plugins into a results list.
 */
using System.Collections.Generic;

namespace IXTERIX.Plugin
{
	public interface IBroadcastPlugin : IPluginCore
	{
		void Release(IBroadcastPluginHost host);

		bool IsInitialized { get; }

		void Prepare();

		void Initialize();

		void Activate();

		bool Close();

		bool OnInterPluginMessageRecieved(IBroadcastPlugin sender, int message, object data, List<object> results);
	}
}
