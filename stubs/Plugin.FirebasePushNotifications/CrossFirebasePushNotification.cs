// Stands in for Plugin.FirebasePushNotifications: topic subscriptions and the push events; the phone
// delivers a push to a topic with ReceiveOnTopic.
namespace Plugin.FirebasePushNotifications;

/// <summary>
/// Unlike the plugin, which subscribes through Firebase Cloud Messaging, this only adds the topic
/// to a local set.
/// </summary>
public class FirebasePushNotificationTokenEventArgs(string token) : EventArgs
{
	public string Token { get; } = token;
}

public class FirebasePushNotificationDataEventArgs(IDictionary<string, object> data) : EventArgs
{
	public IDictionary<string, object> Data { get; } = data;
}

public interface IFirebasePushNotification
{
	event EventHandler<FirebasePushNotificationTokenEventArgs> TokenRefreshed;
	event EventHandler<FirebasePushNotificationDataEventArgs> NotificationReceived;
	event EventHandler<FirebasePushNotificationDataEventArgs> NotificationOpened;
	event EventHandler<FirebasePushNotificationDataEventArgs> NotificationDeleted;
	string[] SubscribedTopics { get; }
	void SubscribeTopic(string topic);
	Task RegisterForPushNotificationsAsync();
	bool ReceiveOnTopic(string topic, IDictionary<string, object> data);
}

public static class CrossFirebasePushNotification
{
	public static IFirebasePushNotification Current { get; } = new FirebasePushNotificationManager();
}

public class FirebasePushNotificationManager : IFirebasePushNotification
{
	readonly HashSet<string> topics = new();

	public event EventHandler<FirebasePushNotificationTokenEventArgs> TokenRefreshed;
	public event EventHandler<FirebasePushNotificationDataEventArgs> NotificationReceived;
#pragma warning disable CS0067 // tapping or swiping away a notification is not played by the phone
	public event EventHandler<FirebasePushNotificationDataEventArgs> NotificationOpened;
	public event EventHandler<FirebasePushNotificationDataEventArgs> NotificationDeleted;
#pragma warning restore CS0067

	public string[] SubscribedTopics { get { lock (topics) return topics.ToArray(); } }

	public void SubscribeTopic(string topic) { lock (topics) topics.Add(topic); }

	// Registration gives the device a fresh token.
	public Task RegisterForPushNotificationsAsync()
	{
		// The token is a random GUID raised at once, not one obtained from Firebase as in the
		// plugin.
		TokenRefreshed?.Invoke(this, new FirebasePushNotificationTokenEventArgs(Guid.NewGuid().ToString("N")));
		return Task.CompletedTask;
	}

	public bool ReceiveOnTopic(string topic, IDictionary<string, object> data)
	{
		lock (topics)
			if (!topics.Contains(topic)) return false;
		NotificationReceived?.Invoke(this, new FirebasePushNotificationDataEventArgs(data));
		return true;
	}
}
