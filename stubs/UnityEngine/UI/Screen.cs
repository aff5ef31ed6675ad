// Stands in for UnityEngine Screen, Display, Resolution, FullScreenMode, SleepTimeout, Input, KeyCode and Camera: plain values; nothing is pressed and no camera renders.
namespace UnityEngine
{
	public enum FullScreenMode
	{
		ExclusiveFullScreen,
		FullScreenWindow,
		MaximizedWindow,
		Windowed
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	/// <summary>One 1920x1080 screen at 96 dpi; a resolution set on it is held.</summary>
	public sealed class Screen
	{
		private static Resolution resolution = new Resolution { width = 1920, height = 1080 };

		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static float dpi { get { return 96f; } }
		public static Resolution currentResolution { get { return resolution; } }
		public static bool fullScreen { get; set; } = true;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreenMode != FullScreenMode.Windowed;
		}
	}

	public class Display
	{
		public static Display[] displays = { new Display() };

		public int renderingWidth { get { return Screen.width; } }
		public int renderingHeight { get { return Screen.height; } }
	}

	public enum KeyCode
	{
		None = 0,
		Return = 13,
		Escape = 27,
		Space = 32,
		KeypadEnter = 271,
		RightArrow = 275,
		LeftArrow = 276,
		F1 = 282,
		F2 = 283,
		F3 = 284,
		RightShift = 303,
		LeftShift = 304
	}

	/// <summary>There are no input devices: nothing is pressed and the mouse rests at the origin.</summary>
	public sealed class Input
	{
		public static Vector3 mousePosition { get { return Vector3.zero; } }

		public static bool GetKeyDown(KeyCode key) { return false; }
		public static bool GetKeyUp(KeyCode key) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
		public static float GetAxis(string axisName) { return 0f; }
	}

	public partial class Camera : Behaviour
	{
		public RenderTexture targetTexture { get; set; }

		/// <summary>Renders the camera's view into its target texture; the renderer is not rebuilt, so the target stays blank.</summary>
		public void Render()
		{
		}
	}
}
