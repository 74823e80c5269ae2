/*
 * Routes values between subscribers and publish sources registered under string keys, kept in two
 * static maps behind one lock. Membership changes and copies of member lists happen under the
 * lock. Calls to GetValue and Receive happen after it is released. Nothing here removes a member
 * once added.
 */
using System.Collections.Generic;
using System.Linq;

namespace IXTERIX.PubSub
{
	/// <summary>
	/// キーごとの購読者と発行元を仲介します。発行元が加わると、その現在値がキーの購読者全員に届き、
	/// 購読者が加わると、キーの発行元の現在値がその購読者に届きます。
	/// </summary>
	public static class PubSubCenter
	{
		private static readonly object _lock = new object();
		private static readonly Dictionary<string, List<object>> _subscribers = new Dictionary<string, List<object>>();
		private static readonly Dictionary<string, List<object>> _sources = new Dictionary<string, List<object>>();

		/// <summary>
		/// 購読者としてキーに加わり、そのキーへ値を送る発行者を受け取ります。
		/// </summary>
		public static IPublisher<T> Join<T>(string key, ISubscriber<T> subscriber)
		{
			// Sources are filtered to IPublishSource<T>, so a source of another value type under
			// the same key is skipped.
			List<IPublishSource<T>> sources;
			lock (_lock)
			{
				Add(_subscribers, key, subscriber);
				sources = Members<IPublishSource<T>>(_sources, key);
			}
			foreach (var source in sources)
			{
				subscriber.Receive(key, source.GetValue(key));
			}
			// Each call returns a new Publisher that holds no state. It can send under any key,
			// not only the one joined.
			return new Publisher<T>();
		}

		/// <summary>
		/// 発行元としてキーに加わり、現在値をキーの購読者に届けます。
		/// </summary>
		public static void Join<T>(string key, IPublishSource<T> source)
		{
			lock (_lock)
			{
				Add(_sources, key, source);
			}
			// The source itself is left out of delivery when it also subscribes to the key.
			Deliver(key, source.GetValue(key), source);
		}

		private static void Add(Dictionary<string, List<object>> map, string key, object member)
		{
			List<object> list;
			if (!map.TryGetValue(key, out list))
			{
				map[key] = list = new List<object>();
			}
			// Adding the same object twice under one key keeps a single entry, so it is not
			// notified twice.
			if (!list.Contains(member))
			{
				list.Add(member);
			}
		}

		private static List<TMember> Members<TMember>(Dictionary<string, List<object>> map, string key)
		{
			List<object> list;
			return map.TryGetValue(key, out list) ? list.OfType<TMember>().ToList() : new List<TMember>();
		}

		/// <summary>
		/// provider 以外のキーの購読者に値を届け、届いた相手がいればtrueを返します。
		/// </summary>
		private static bool Deliver<T>(string key, T value, object provider)
		{
			List<ISubscriber<T>> subscribers;
			lock (_lock)
			{
				subscribers = Members<ISubscriber<T>>(_subscribers, key);
			}
			bool delivered = false;
			// Receive runs on a copied list outside the lock, so other threads can join while
			// handlers run. A subscriber passed as provider does not receive its own value.
			foreach (var subscriber in subscribers.Where(s => !ReferenceEquals(s, provider)))
			{
				subscriber.Receive(key, value);
				delivered = true;
			}
			return delivered;
		}

		private class Publisher<T> : IPublisher<T>
		{
			public bool Send(string key, T value, object provider)
			{
				return Deliver(key, value, provider);
			}
		}
	}
}
