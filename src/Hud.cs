using UnityEngine;

namespace ImplantsMod
{
	public static class Hud
	{
		static string toast;
		static float toastTime;
		static GUIStyle toastStyle;
		static GUIStyle labelStyle;

		/// <summary>
		/// A new toast replaces the current one and restarts the 3 s display.
		/// </summary>
		public static void Toast(string message)
		{
			toast = message;
			toastTime = 3f;
		}

		public static void Draw()
		{
			// Styles are built here because GUI.skin is only available during GUI drawing.
			if (toastStyle == null)
			{
				toastStyle = new GUIStyle(GUI.skin.label);
				toastStyle.alignment = TextAnchor.MiddleCenter;
				toastStyle.fontSize = 18;
				toastStyle.normal.textColor = new Color(0.6f, 0.85f, 1f, 1f);

				labelStyle = new GUIStyle(GUI.skin.label);
				labelStyle.alignment = TextAnchor.MiddleCenter;
				labelStyle.fontSize = 12;
				labelStyle.normal.textColor = Color.white;
			}

			if (toastTime > 0f)
			{
				// Uses unscaled time, so the toast still counts down while the game is paused. OnGUI
				// runs for several events a frame, so only the repaint counts the frame's time.
				if (Event.current.type == EventType.Repaint) toastTime -= Time.unscaledDeltaTime;
				GUI.Label(new Rect(0f, 60f, Screen.width, 40f), toast, toastStyle);
			}

			TumorBot.Draw();
		}
	}
}
