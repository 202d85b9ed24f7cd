// Engine stand-in (player): the typed commands that stand in for the player's hands (tap, type, key, axis, click, drag, wait, show, quit).
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace Player
{
	internal static class Commands
	{
		/// <summary>A command the player cannot run (unknown name, bad argument): printed as an error line.</summary>
		private sealed class Usage : Exception { public Usage(string message) : base(message) { } }

		/// <summary>Runs one command line, then a frame (show and wait run none more); false for quit.</summary>
		internal static bool Run(string line)
		{
			string[] w = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0) return true;
			string rest = w.Length > 1 ? w[1].Trim() : string.Empty;
			try
			{
				switch (w[0])
				{
					case "quit": return false;
					case "wait": Frames(number(rest)); return true;
					case "show": show(rest); return true;
					case "tap": tap(rest); break;
					case "type": type(rest); break;
					case "key": key(rest); break;
					case "axis": axis(rest); break;
					case "click": click(rest); break;
					case "drag": drag(rest); break;
					default: Console.WriteLine("error: unknown command '" + w[0] + "'"); return true;
				}
			}
			catch (Usage e) { Console.WriteLine("error: " + e.Message); return true; }
			catch (Exception e) { Debug.LogException(e); }
			Frames(1);
			return true;
		}

		/// <summary>
		/// Runs frames on the virtual step, until the game quits. Before each, the game's requests in flight get real
		/// time to finish (up to 30 s), so a reply is in by the next frame, as on a fast network.
		/// </summary>
		internal static void Frames(int n)
		{
			for (int i = 0; i < n && !Runtime.QuitRequested; i++)
			{
				RequestHandler rh = UnityEngine.Object.FindObjectOfType(typeof(RequestHandler)) as RequestHandler;
				for (DateTime end = DateTime.UtcNow.AddSeconds(30); rh != null && rh.OngoingRequests.Values.Any(w => !w.isDone) && DateTime.UtcNow < end; ) Thread.Sleep(1);
				Runtime.Step();
			}
		}

		private static int number(string s)
		{
			int n;
			if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out n) || n < 0) throw new Usage("not a frame count: '" + s + "'");
			return n;
		}

		private static string[] args(string s, int n, string usage)
		{
			string[] a = s.Split(' ', n, StringSplitOptions.RemoveEmptyEntries);
			if (a.Length < n) throw new Usage("usage: " + usage);
			return a;
		}

		/// <summary>
		/// An object by name, or by the last names of its path ("Panel/BtnOk"): the newest active one (else the newest),
		/// or with "#N" the N-th active one in creation order.
		/// </summary>
		internal static GameObject Find(string name, bool activeOnly)
		{
			int hash = name.LastIndexOf('#'), nth = 0;
			if (hash > 0 && int.TryParse(name.Substring(hash + 1), out nth)) name = name.Substring(0, hash);
			GameObject found = null;
			foreach (GameObject g in Runtime.s_objects)
			{
				if (g.m_destroyed || ((activeOnly || nth > 0) && !g.activeInHierarchy) || !(g.name == name || (name.Contains('/') && ("/" + pathOf(g)).EndsWith("/" + name)))) continue;
				if (--nth == 0) return g;
				if (found == null || g.activeInHierarchy || !found.activeInHierarchy) found = g;
			}
			return nth < 0 ? found : null;
		}

		private static string pathOf(GameObject g)
		{
			string p = g.name;
			for (Transform t = g.transform.parent; t != null; t = t.parent) p = t.name + "/" + p;
			return p;
		}

		private static T control<T>(string name) where T : Component
		{
			GameObject g = Find(name, true);
			T c = g != null ? g.GetComponent<T>() : null;
			if (c == null) throw new Usage("no active " + (typeof(T) == typeof(AutoSpriteControlBase) ? "control" : typeof(T).Name) + " '" + name + "'");
			return c;
		}

		private static void tap(string name) { control<AutoSpriteControlBase>(name).Tap(); }

		private static void type(string s)
		{
			string[] a = args(s, 2, "type NAME TEXT");
			GameObject g = Find(a[0], true);
			GUI_EZColorPicker picker = g != null ? g.GetComponent<GUI_EZColorPicker>() : null;
			UISlider slider = g != null ? g.GetComponent<UISlider>() : null;
			float v;
			if (slider != null)
			{
				// A slider is dragged to the value (0 to 1) and let go.
				if (!float.TryParse(a[1], NumberStyles.Float, CultureInfo.InvariantCulture, out v)) throw new Usage("not a slider value: '" + a[1] + "'");
				slider.Value = v;
				POINTER_INFO ptr = new POINTER_INFO();
				ptr.evt = POINTER_INFO.INPUT_EVENT.RELEASE;
				slider.OnInput(ptr);
			}
			else if (picker == null) control<UITextField>(a[0]).Type(a[1]);
			else if (!picker.InputHex(a[1])) throw new Usage("not a colour: '" + a[1] + "'");
		}

		private static void key(string s)
		{
			string[] a = args(s, 2, "key KEYCODE FRAMES");
			KeyCode k;
			if (!Enum.TryParse(a[0], out k)) throw new Usage("unknown key '" + a[0] + "'");
			int n = number(a[1]);
			Input.SetKey(k, true);
			Frames(n);
			Input.SetKey(k, false);
		}

		private static void axis(string s)
		{
			// The name may hold spaces ("Steering Keyboard"): the value and the frame count are the last two words.
			string[] a = s.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (a.Length < 3) throw new Usage("usage: axis NAME VALUE FRAMES");
			string name = string.Join(" ", a, 0, a.Length - 2);
			float v;
			if (!float.TryParse(a[a.Length - 2], NumberStyles.Float, CultureInfo.InvariantCulture, out v)) throw new Usage("not a value: '" + a[a.Length - 2] + "'");
			int n = number(a[a.Length - 1]);
			Input.SetAxis(name, v);
			Input.SetButton(name, v != 0f);
			Frames(n);
			Input.SetAxis(name, 0f);
			Input.SetButton(name, false);
		}

		private static void click(string s)
		{
			string[] a = args(s, 2, "click X Y");
			press(point(a[0], a[1], s), point(a[0], a[1], s), 1);
		}

		private static void drag(string s)
		{
			string[] a = s.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (a.Length < 4) throw new Usage("usage: drag X1 Y1 X2 Y2 [BUTTON]");
			press(point(a[0], a[1], s), point(a[2], a[3], s), 10, a.Length > 4 ? number(a[4]) : 0);
		}

		private static Vector3 point(string x, string y, string s)
		{
			float px, py;
			if (!float.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out px) || !float.TryParse(y, NumberStyles.Float, CultureInfo.InvariantCulture, out py))
				throw new Usage("not a screen point: '" + s + "'");
			return new Vector3(px, py, 0f);
		}

		/// <summary>
		/// Mouse button b down at from, moved to to over the frames (one frame each; the Mouse X and Y axes give each
		/// frame's move, a tenth of its pixels as at the engine's default sensitivity), then up. Button 0 is the
		/// "Mouse Input" button, any other "Mouse Drag (Editor)".
		/// </summary>
		private static void press(Vector3 from, Vector3 to, int frames, int b = 0)
		{
			string button = b == 0 ? "Mouse Input" : "Mouse Drag (Editor)";
			Input.SetMouseButton(b, true);
			Input.SetButton(button, true);
			Vector3 last = from;
			for (int i = 1; i <= frames; i++)
			{
				Vector3 p = Vector3.Lerp(from, to, frames == 1 ? 1f : (i - 1) / (frames - 1f));
				Input.SetAxis("Mouse X", (p.x - last.x) * 0.1f);
				Input.SetAxis("Mouse Y", (p.y - last.y) * 0.1f);
				Input.SetMousePosition(last = p);
				Frames(1);
			}
			Input.SetAxis("Mouse X", 0f);
			Input.SetAxis("Mouse Y", 0f);
			Input.SetMouseButton(b, false);
			Input.SetButton(button, false);
		}

		/// <summary>Prints a control's text and state, or an object's active state, and a scroll list's position.</summary>
		private static void show(string name)
		{
			GameObject g = Find(name, false);
			if (g == null) throw new Usage("no object '" + name + "'");
			string s = g.activeInHierarchy ? "active" : "inactive";
			AutoSpriteControlBase c = g.GetComponent<AutoSpriteControlBase>();
			SpriteText st = g.GetComponent<SpriteText>();
			if (c is UIStateToggleBtn) s += " state=" + ((UIStateToggleBtn)c).StateName;
			if (c is UIRadioBtn) s += " value=" + ((UIRadioBtn)c).Value;
			if (c is UIPanelTab) s += " value=" + ((UIPanelTab)c).Value;
			if (c is UISlider) s += " value=" + ((UISlider)c).Value.ToString(CultureInfo.InvariantCulture);
			if (c is UIButton && ((UIButton)c).controlState == UIButton.CONTROL_STATE.DISABLED || c != null && !c.controlIsEnabled) s += " disabled";
			if (c != null) s += " text=\"" + c.Text + "\"";
			else if (st != null) s += " text=\"" + st.Text + "\"";
			GUI_EZColorPicker p = g.GetComponent<GUI_EZColorPicker>();
			if (p != null) s += " colour=" + hex(p.PaletteColor);
			UIScrollList l = g.GetComponent<UIScrollList>();
			if (l != null) s += " position=" + l.ScrollPosition.ToString(CultureInfo.InvariantCulture);
			Console.WriteLine(name + ": " + s);
		}

		private static string hex(Color c)
		{
			return ((int)Math.Round(c.r * 255)).ToString("X2") + ((int)Math.Round(c.g * 255)).ToString("X2") + ((int)Math.Round(c.b * 255)).ToString("X2") + ((int)Math.Round(c.a * 255)).ToString("X2");
		}
	}
}
