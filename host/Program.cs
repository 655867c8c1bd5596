/*
 * Runs the game scripts in real time from a command script read on standard input. A background
 * thread queues the input lines, and the main loop alternates between carrying out commands and
 * running one frame every 1/30 s. Commands run between frames until the input is empty, a wait is
 * hit or quit is read. Tap and drag do not act at once: they queue touch sets that Frame hands to
 * Input and Physics, one set per frame. Boot must run before the first frame, and input ending
 * stops the loop once any pending wait has passed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// The start: does the engine's part for the game scripts. Frames run in real time from the Intro
/// scene; typed commands, one a line, are carried out between frames.
/// </summary>
public static class Host
{
	/// <summary>
	/// Each Frame advances the engine by this step, and Main schedules frames on the same step, so
	/// game time and wall time stay in step at 30 frames a second.
	/// </summary>
	public const float FrameTime = 1f / 30f;

	/// <summary>The touches of the coming frames, each with the object it lies on (or none).</summary>
	static readonly Queue<KeyValuePair<Touch[], GameObject>> touchFrames = new Queue<KeyValuePair<Touch[], GameObject>>();

	/// <summary>
	/// Clears touches left from an earlier run so they are not replayed, and fills Engine.levels
	/// with the scene loaders before Reset is given the name Intro.
	/// </summary>
	public static void Boot()
	{
		touchFrames.Clear();
		Scenes.Register();
		Engine.Reset("Intro");
	}

	public static void Frame()
	{
		// A frame uses at most one queued touch set, so a tap spans two frames and a drag twelve.
		if (touchFrames.Count > 0)
		{
			KeyValuePair<Touch[], GameObject> next = touchFrames.Dequeue();
			Input.touches = next.Key;
			Physics.touchedObject = next.Value;
		}
		else
		{
			// With nothing queued, the frame sees no touches and no touched object, so a touch
			// never carries over into a later frame.
			Input.touches = new Touch[0];
			Physics.touchedObject = null;
		}
		Engine.Frame(FrameTime);
	}

	/// <summary>
	/// Carries out one command other than wait and quit; returns what it prints.
	/// </summary>
	public static string Do(string line)
	{
		// Empty entries are dropped, so repeated spaces are harmless, and a blank line gives no
		// words and prints nothing.
		string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return null;
		switch (words[0])
		{
			case "tap":
				// One touch on the object (Began, then Ended on the next frame); an inactive or
				// missing object leaves the touch on empty space.
				GameObject hit = GameObject.Find(words[1]);
				// Both frames carry the same object, which is what Physics.touchedObject reports;
				// the position is a fixed point and does not pick the object.
				touchFrames.Enqueue(Touches(TouchPhase.Began, 512f, 384f, hit));
				touchFrames.Enqueue(Touches(TouchPhase.Ended, 512f, 384f, hit));
				return null;
			case "drag":
				// For example, drag 0 0 100 50 queues Began at (0,0), Moved at (10,5), (20,10) …
				// (100,50), then Ended at (100,50); no object is attached, so only the positions
				// count.
				float x1 = Number(words[1]), y1 = Number(words[2]), x2 = Number(words[3]), y2 = Number(words[4]);
				touchFrames.Enqueue(Touches(TouchPhase.Began, x1, y1, null));
				for (int step = 1; step <= 10; step++)
					touchFrames.Enqueue(Touches(TouchPhase.Moved, x1 + (x2 - x1) * step / 10f, y1 + (y2 - y1) * step / 10f, null));
				touchFrames.Enqueue(Touches(TouchPhase.Ended, x2, y2, null));
				return null;
			case "press":
				// Press does nothing when the control is disabled, and Control gives null both for
				// a missing or inactive object and for one without that component.
				UIControl control = Control<UIControl>(words[1]);
				if (control == null)
					return "no control " + words[1];
				control.Press();
				return null;
			case "slide":
				UISlider slider = Control<UISlider>(words[1]);
				if (slider == null)
					return "no slider " + words[1];
				slider.Slide(Number(words[2]));
				return null;
			case "show":
				return Show(words[1]);
			default:
				// The whole line is echoed back, not just the first word.
				return "unknown command: " + line;
		}
	}

	static T Control<T>(string name) where T : class
	{
		GameObject go = GameObject.Find(name);
		return go == null ? null : go.GetComponent<T>();
	}

	static float Number(string text)
	{
		// Invariant culture makes "0.5" parse the same whatever the machine's locale; text that is
		// not a number throws.
		return float.Parse(text, CultureInfo.InvariantCulture);
	}

	static KeyValuePair<Touch[], GameObject> Touches(TouchPhase phase, float x, float y, GameObject hit)
	{
		// Always finger 0, so every queued touch is a single-finger touch.
		Touch touch = new Touch { fingerId = 0, phase = phase, position = new Vector2(x, y) };
		return new KeyValuePair<Touch[], GameObject>(new[] { touch }, hit);
	}

	/// <summary>An object's state: active, position, renderer, text, control and script state.</summary>
	public static string Show(string name)
	{
		GameObject go = GameObject.Find(name);
		if (go == null)
			return name + ": not found or inactive";
		// Each part is added only when the object has that component, so the line lists just what
		// the object carries.
		StringBuilder text = new StringBuilder(name + ": active pos=" + go.transform.position);
		if (go.renderer != null)
			text.Append(" renderer=" + (go.renderer.enabled ? "on" : "off"));
		if (go.collider != null)
			text.Append(" collider=" + (go.collider.enabled ? "on" : "off"));
		if (go.renderer != null && go.renderer.material != null)
			text.Append(" color=" + go.renderer.material.color);
		SpriteText sprite = go.GetComponent<SpriteText>();
		if (sprite != null)
			text.Append(" text=\"" + sprite.Text + "\"");
		UIButton button = go.GetComponent<UIButton>();
		if (button != null)
			text.Append(" text=\"" + button.Text + "\"");
		UIControl control = go.GetComponent<UIControl>();
		if (control != null)
			text.Append(" enabled=" + control.controlIsEnabled);
		UIStateToggleBtn toggle = go.GetComponent<UIStateToggleBtn>();
		if (toggle != null)
			text.Append(" state=" + toggle.StateNum + (toggle.hidden ? " hidden" : ""));
		UIRadioBtn radio = go.GetComponent<UIRadioBtn>();
		if (radio != null)
			text.Append(" value=" + radio.Value);
		UISlider slider = go.GetComponent<UISlider>();
		if (slider != null)
			text.Append(" value=" + slider.Value);
		UIBistateInteractivePanel panel = go.GetComponent<UIBistateInteractivePanel>();
		if (panel != null)
			text.Append(panel.isShowing ? " shown" : " dismissed");
		PieceScript piece = go.GetComponent<PieceScript>();
		if (piece != null)
			text.Append(" selected=" + piece.isSelected + " targeted=" + piece.isTargeted +
				" attackable=" + piece.isAttackable + " inCheck=" + piece.isInCheck);
		MeshFilter meshFilter = go.GetComponent<MeshFilter>();
		if (meshFilter != null && meshFilter.mesh != null)
			text.Append(" mesh=" + meshFilter.mesh.name);
		if (go.audio != null)
			text.Append(" volume=" + go.audio.volume.ToString("F3") + (go.audio.isPlaying ? " playing" : ""));
		if (go.particleEmitter != null)
			text.Append(" emit=" + go.particleEmitter.emit);
		if (go.light != null)
			text.Append(" light=" + go.light.intensity.ToString("F2") + (go.light.enabled ? "" : " off"));
		return text.ToString();
	}

	static void Main()
	{
		Boot();
		// Hands the lines from the reader thread to the main loop without explicit locking.
		BlockingCollection<string> lines = new BlockingCollection<string>();
		Thread reader = new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null)
				lines.Add(line);
			// Marks the end of input so the loop can stop once the remaining lines are taken.
			lines.CompleteAdding();
		});
		// A background thread does not keep the process alive, so returning on quit is not held up
		// by a ReadLine still waiting.
		reader.IsBackground = true;
		reader.Start();

		Stopwatch clock = Stopwatch.StartNew();
		double waitUntil = 0;
		double nextFrame = 0;
		while (true)
		{
			string command;
			// Lines are taken only once any wait has passed, and only the lines already read; the
			// loop does not block for more input between frames.
			while (clock.Elapsed.TotalSeconds >= waitUntil && lines.TryTake(out command))
			{
				// Quit and wait are handled here because Do does not know them and would answer
				// "unknown command".
				string[] words = command.Trim().Split(' ');
				if (words[0] == "quit")
					return;
				if (words[0] == "wait")
				{
					// For example, wait 1.5 read at 10 s sets waitUntil to 11.5 s; about 45 frames
					// run meanwhile, and the break holds back every later line until then.
					waitUntil = clock.Elapsed.TotalSeconds + Number(words[1]);
					break;
				}
				string output = Do(command);
				if (output != null)
					Console.WriteLine(output);
			}
			// End of input stops the run only after a pending wait is over, so a final wait still
			// lets its frames play out.
			if (lines.IsCompleted && clock.Elapsed.TotalSeconds >= waitUntil)
				return;
			Frame();
			// nextFrame is an absolute schedule, so a slow frame is made up: when the loop runs
			// late the sleep is negative, none is taken and the next frame follows at once.
			nextFrame += FrameTime;
			// For example, nextFrame 1.0 s at elapsed 0.98 s gives 20 ms; the cast truncates
			// toward zero.
			int sleep = (int)((nextFrame - clock.Elapsed.TotalSeconds) * 1000);
			if (sleep > 0)
				Thread.Sleep(sleep);
		}
	}
}
