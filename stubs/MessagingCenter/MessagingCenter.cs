// Stands in for Microsoft.Maui.Controls.MessagingCenter, which MAUI 10 made internal: messages keyed by text,
// sender type and argument type go to the live subscribers, synchronously on the sending thread.
using System.Reflection;

namespace Microsoft.Maui.Controls;

public interface IMessagingCenter
{
	void Send<TSender, TArgs>(TSender sender, string message, TArgs args);
	void Send<TSender>(TSender sender, string message);
	void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback);
	void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback);
	void Unsubscribe<TSender, TArgs>(object subscriber, string message);
	void Unsubscribe<TSender>(object subscriber, string message);
}

/// <summary>
/// No argument is checked here: a null subscriber or message is stored or sent as it is, where
/// MAUI's MessagingCenter throws ArgumentNullException. The Subscribe overload that filters by
/// source is absent.
/// </summary>
public class MessagingCenter : IMessagingCenter
{
	public static IMessagingCenter Instance { get; } = new MessagingCenter();

	// Invoke gets (subscriber, sender, args).
	record Subscription(WeakReference Subscriber, Action<object, object, object> Invoke);

	readonly Dictionary<(string, Type, Type), List<Subscription>> subscriptions = new();

	public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) => Instance.Send(sender, message, args);
	public static void Send<TSender>(TSender sender, string message) => Instance.Send(sender, message);
	public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback) => Instance.Subscribe(subscriber, message, callback);
	public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback) => Instance.Subscribe(subscriber, message, callback);
	public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) => Instance.Unsubscribe<TSender, TArgs>(subscriber, message);
	public static void Unsubscribe<TSender>(object subscriber, string message) => Instance.Unsubscribe<TSender>(subscriber, message);

	void IMessagingCenter.Send<TSender, TArgs>(TSender sender, string message, TArgs args) => Deliver((message, typeof(TSender), typeof(TArgs)), sender, args);
	void IMessagingCenter.Send<TSender>(TSender sender, string message) => Deliver((message, typeof(TSender), null), sender, null);

	void IMessagingCenter.Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback) =>
		Add((message, typeof(TSender), typeof(TArgs)), subscriber, Invoker(subscriber, callback, static (c, s, a) => c((TSender)s, (TArgs)a)));
	void IMessagingCenter.Subscribe<TSender>(object subscriber, string message, Action<TSender> callback) =>
		Add((message, typeof(TSender), null), subscriber, Invoker(subscriber, callback, static (c, s, a) => c((TSender)s)));

	void IMessagingCenter.Unsubscribe<TSender, TArgs>(object subscriber, string message) => Remove((message, typeof(TSender), typeof(TArgs)), subscriber);
	void IMessagingCenter.Unsubscribe<TSender>(object subscriber, string message) => Remove((message, typeof(TSender), null), subscriber);

	void Remove((string, Type, Type) key, object subscriber)
	{
		lock (subscriptions)
			if (subscriptions.TryGetValue(key, out var list))
				list.RemoveAll(s => s.Subscriber.Target == subscriber);
	}

	// A callback on the subscriber itself is kept through its method only, so the subscriber can be collected;
	// any other callback (a closure) is kept as it is.
	static Action<object, object, object> Invoker<TDelegate>(object subscriber, TDelegate callback, Action<TDelegate, object, object> call) where TDelegate : Delegate =>
		callback.Target == subscriber ? Weak(callback.Method, call) : (_, sender, args) => call(callback, sender, args);

	// Apart from Invoker, so that its closure does not hold the callback (and through it the subscriber).
	static Action<object, object, object> Weak<TDelegate>(MethodInfo method, Action<TDelegate, object, object> call) where TDelegate : Delegate =>
		(target, sender, args) => call((TDelegate)method.CreateDelegate(typeof(TDelegate), target), sender, args);

	void Add((string, Type, Type) key, object subscriber, Action<object, object, object> invoke)
	{
		lock (subscriptions)
		{
			if (!subscriptions.TryGetValue(key, out var list)) subscriptions[key] = list = new();
			list.Add(new Subscription(new WeakReference(subscriber), invoke));
		}
	}

	void Deliver((string, Type, Type) key, object sender, object args)
	{
		List<Subscription> list, current;
		lock (subscriptions)
		{
			if (!subscriptions.TryGetValue(key, out list)) return;
			list.RemoveAll(s => !s.Subscriber.IsAlive);
			current = list.ToList();
		}
		foreach (var s in current)
		{
			var subscriber = s.Subscriber.Target;
			bool stillSubscribed;
			lock (subscriptions) stillSubscribed = list.Contains(s);
			if (subscriber != null && stillSubscribed) s.Invoke(subscriber, sender, args);
		}
	}
}
