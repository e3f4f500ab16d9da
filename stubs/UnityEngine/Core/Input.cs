// Stand-in for the game engine's Input (keys pressed through StandIn.PressKey, a mouse/pointer state set by the
// start, no touches), Touch and KeyCode.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Touch
	{
		public Vector2 position { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> s_Queued = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
		static Vector3 s_Mouse;
		static bool s_MouseHeld, s_MouseQueuedDown;
		static bool s_MouseDown;

		internal static void Reset()
		{
			lock (s_Queued) s_Queued.Clear();
			s_Down.Clear();
			s_Mouse = Vector3.zero; s_MouseHeld = false; s_MouseQueuedDown = false; s_MouseDown = false;
		}

		internal static void Press(KeyCode key) { lock (s_Queued) s_Queued.Add(key); }

		internal static void SetMouse(Vector3 position, bool down)
		{
			s_Mouse = position;
			if (down && !s_MouseHeld) s_MouseQueuedDown = true;
			s_MouseHeld = down;
		}

		internal static void BeginFrame()
		{
			s_Down.Clear();
			lock (s_Queued) { foreach (KeyCode k in s_Queued) s_Down.Add(k); s_Queued.Clear(); }
			s_MouseDown = s_MouseQueuedDown; s_MouseQueuedDown = false;
		}

		internal static void EndFrame() { s_Down.Clear(); s_MouseDown = false; }

		public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
		/// <summary>
		/// True only on the frame a queued press is moved into s_Down, the same as GetKeyDown,
		/// unlike Unity, where GetKey stays true on every frame the key is held.
		/// </summary>
		public static bool GetKey(KeyCode key) { return s_Down.Contains(key); }

		public static Vector3 mousePosition { get { return s_Mouse; } }
		/// <summary>
		/// Only button 0 can ever read as pressed in this stub, unlike Unity, which also reports
		/// buttons 1 and 2.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && (s_MouseHeld || s_MouseDown); }
		public static bool GetMouseButtonDown(int button) { return button == 0 && s_MouseDown; }

		public static int touchCount { get { return 0; } }
		public static Touch[] touches { get { return new Touch[0]; } }
		public static Touch GetTouch(int index) { throw new System.ArgumentException("Index out of bounds."); }
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Clear = 12,
		Return = 13,
		Pause = 19,
		Escape = 27,
		Space = 32,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
		N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
		Delete = 127,
		Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
		KeypadPeriod = 266,
		KeypadDivide = 267,
		KeypadMultiply = 268,
		KeypadMinus = 269,
		KeypadPlus = 270,
		KeypadEnter = 271,
		KeypadEquals = 272,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		Insert = 277,
		Home = 278,
		End = 279,
		PageUp = 280,
		PageDown = 281,
		F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306,
		RightAlt = 307,
		LeftAlt = 308,
		Menu = 319,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325
	}
}
