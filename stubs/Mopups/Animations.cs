// Stands in for Mopups' popup animations (Mopups.Animations, Mopups.Enums): the settings the dialogs' XAML gives.
using Mopups.Animations.Base;
using Mopups.Enums;

namespace Mopups.Enums
{
	public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }
}

namespace Mopups.Animations.Base
{
	public interface IPopupAnimation { }

	/// <summary>
	/// These classes only hold settings and animate nothing, whereas Mopups plays its animations
	/// when a popup opens or closes.
	/// </summary>
	public abstract class BaseAnimation : IPopupAnimation
	{
		public uint DurationIn { get; set; } = 200;
		public uint DurationOut { get; set; } = 200;
		public Easing EasingIn { get; set; } = Easing.Linear;
		public Easing EasingOut { get; set; } = Easing.Linear;
	}
}

namespace Mopups.Animations
{
	public class FadeAnimation : BaseAnimation
	{
		public bool HasBackgroundAnimation { get; set; } = true;
	}

	public class ScaleAnimation : FadeAnimation
	{
		public MoveAnimationOptions PositionIn { get; set; }
		public MoveAnimationOptions PositionOut { get; set; }
		public double ScaleIn { get; set; } = 0.8;
		public double ScaleOut { get; set; } = 0.8;
	}
}
