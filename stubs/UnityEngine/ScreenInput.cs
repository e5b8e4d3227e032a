// Stands in for Unity's Screen, Input, KeyCode and iPhone: a fixed screen and input fed by the device.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
		KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Menu = 319,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
	}

	public static class Screen
	{
		public static int width = 1024;
		public static int height = 768;
		public static float dpi = 132f;
	}

	// The device feeds it: mousePosition, SetMouseButton (press/release), SetKeyDown (a press for one frame).
	// A press or release counts in the frame that follows it.
	public static class Input
	{
		class FrameEvent
		{
			int m_raised = int.MinValue;
			int m_seen = -1;

			public void Raise()
			{
				m_raised = Time.frameCount;
				m_seen = -1;
			}

			public bool Active
			{
				get
				{
					int frame = Time.frameCount;
					if (m_seen < 0 && frame >= m_raised && frame <= m_raised + 1)
					{
						m_seen = frame;
					}
					return m_seen == frame;
				}
			}
		}

		static readonly bool[] s_held = new bool[3];
		static readonly FrameEvent[] s_down = { new FrameEvent(), new FrameEvent(), new FrameEvent() };
		static readonly FrameEvent[] s_up = { new FrameEvent(), new FrameEvent(), new FrameEvent() };
		static readonly Dictionary<KeyCode, FrameEvent> s_keys = new Dictionary<KeyCode, FrameEvent>();

		public static Vector3 mousePosition { get; set; }

		public static void SetMouseButton(int button, bool down)
		{
			if (s_held[button] != down)
			{
				s_held[button] = down;
				(down ? s_down : s_up)[button].Raise();
			}
		}

		// A new boot starts the frame count again: no press of the last one is left to come back at its frame.
		internal static void Reset()
		{
			s_keys.Clear();
			for (int i = 0; i < s_held.Length; ++i)
			{
				s_held[i] = false;
				s_down[i] = new FrameEvent();
				s_up[i] = new FrameEvent();
			}
		}

		public static void SetKeyDown(KeyCode key)
		{
			if (!s_keys.TryGetValue(key, out FrameEvent e))
			{
				s_keys[key] = e = new FrameEvent();
			}
			e.Raise();
		}

		public static bool GetMouseButton(int button)
		{
			return s_held[button];
		}

		public static bool GetMouseButtonUp(int button)
		{
			return s_up[button].Active;
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return s_keys.TryGetValue(key, out FrameEvent e) && e.Active;
		}

		// One finger while the (left) button is held.
		public static int touchCount
		{
			get { return s_held[0] ? 1 : 0; }
		}
	}

	public static class iPhone
	{
		// Files are never backed up to iCloud here: nothing to mark.
		public static void SetNoBackupFlag(string path)
		{
		}
	}
}
