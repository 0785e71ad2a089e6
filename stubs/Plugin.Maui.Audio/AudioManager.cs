// Stands in for Plugin.Maui.Audio's IAudioManager and IAudioPlayer (interfaces only: the app never creates a manager).
namespace Plugin.Maui.Audio;

public interface IAudioPlayer : IDisposable
{
	void Play();
}

public interface IAudioManager
{
	IAudioPlayer CreatePlayer(Stream audioStream);
}
