using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

// The controller and the engine are singletons: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the start as a user would: scene loaders, frames, typed commands. Frames run faster than
/// real time; the controller's own 200 ms timer stays real.
/// </summary>
static class Play
{
	static readonly TextWriter console = Console.Out;
	static StringWriter log;
	static TextWriter syncLog;

	/// <summary>A new run of the program: fresh singletons and statics, prefs in a new folder.</summary>
	public static void Boot(string dataPath = null)
	{
		FreshProgram();
		Application.persistentDataPath = dataPath ?? Directory.CreateTempSubdirectory("game").FullName;
		log = new StringWriter();
		syncLog = TextWriter.Synchronized(log);
		Console.SetOut(syncLog);
		Host.Boot();
	}

	/// <summary>What the game logged in this run; the timer thread writes to it too.</summary>
	public static string Log
	{
		get
		{
			lock (syncLog)
				return log.ToString();
		}
	}

	public static void Do(string command)
	{
		string output = Host.Do(command);
		if (output != null)
			Console.WriteLine(output);
	}

	/// <summary>Runs frames for this many seconds of game time.</summary>
	public static void Wait(float seconds)
	{
		for (int i = 0; i < seconds / Host.FrameTime; i++)
		{
			Host.Frame();
			if (i % 4 == 0)
				Thread.Sleep(1);
		}
	}

	/// <summary>Runs frames until the condition holds; false after the real-time bound.</summary>
	public static bool Until(Func<bool> condition, double realSeconds = 60)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (clock.Elapsed.TotalSeconds < realSeconds)
		{
			if (condition())
				return true;
			Host.Frame();
			// About twice real time: a human move stays well inside a 75 s move timer.
			Thread.Sleep(15);
		}
		return condition();
	}

	public static GameObject Find(string name)
	{
		return GameObject.Find(name);
	}

	public static T Get<T>(string name)
	{
		return GameObject.Find(name).GetComponent<T>();
	}

	public static string Text(string name)
	{
		return Get<SpriteText>(name).Text;
	}

	/// <summary>Intro, then the setup screen with its preview running.</summary>
	public static void ToSetup(string dataPath = null)
	{
		Boot(dataPath);
		PastIntro();
	}

	public static void PastIntro()
	{
		Wait(14.5f);
		Assert.True(Until(() => Application.loadedLevelName == "GameSetup" && Find("Piece101") != null));
	}

	/// <summary>A new run of the program in the full edition, on the setup screen.</summary>
	public static void FullEdition(string dataPath)
	{
		Boot(dataPath);
		Globals.liteIsEnabled = 0;
		PastIntro();
	}

	public static bool Shown(string panel)
	{
		return Get<UIBistateInteractivePanel>(panel).isShowing;
	}

	/// <summary>From the setup screen: a local game with the seats as set, in Scene0.</summary>
	public static void StartLocalGame()
	{
		Do("press StartLocalGame");
		Assert.True(Until(() => Application.loadedLevelName == "Scene0" && Find("turnText") != null && Text("turnText") != ""));
	}

	/// <summary>Each seat's toggle to the given state, seats 1 to 4 in order.</summary>
	public static void Seats(params int[] states)
	{
		for (int seat = 1; seat <= states.Length; seat++)
			SetSeat(seat, states[seat - 1]);
	}

	/// <summary>Seat n (1-4) from its current state to the given one: 0 empty, 1 Human ... 4 Hard.</summary>
	public static void SetSeat(int seat, int state)
	{
		while (Get<UIStateToggleBtn>("configP" + seat).StateNum != state)
			Do("press configP" + seat);
	}

	/// <summary>Purple (seat 1) against Blue (seat 2), both human, until the first seat is to move.</summary>
	public static void TwoSeatGame()
	{
		ToSetup();
		Seats(1, 1, 0, 0);
		StartLocalGame();
		Assert.True(Until(() => Text("playerIndicator") != ""));
	}

	/// <summary>The seat (1-4) the indicator names, 0 for none.</summary>
	public static int Seat()
	{
		string text = Text("playerIndicator");
		return text == "" ? 0 : int.Parse(text.Substring(7, 1));
	}

	/// <summary>A human move: select the piece, tap the target marker or piece, confirm.</summary>
	public static void Move(string piece, string target)
	{
		int seat = Seat();
		Select(piece);
		Assert.True(Until(() => Find(target) != null));
		Do("tap " + target);
		Assert.True(Until(() => Get<UIBistateInteractivePanel>("moveConfirmPanel").isShowing));
		Do("press ConfirmButton");
		Assert.True(Until(() => Seat() != 0 && Seat() != seat));
	}

	/// <summary>Presses a slot's button once the slot names have come in and enabled it.</summary>
	public static void PressSlot(int slot)
	{
		Assert.True(Until(() => Get<UIButton>("LoadSlot" + slot + "/LoadSlotButton").controlIsEnabled));
		Do("press LoadSlot" + slot + "/LoadSlotButton");
	}

	public static void Select(string piece)
	{
		Do("tap " + piece);
		Assert.True(Until(() => Get<PieceScript>(piece).isSelected));
	}

	/// <summary>Where the engine has the piece, as "x,y".</summary>
	public static string Square(short pieceID)
	{
		Coord at = ChessEngine.Instance.positionForPiece(pieceID);
		return at.x + "," + at.y;
	}

	public static object Field(object target, string name)
	{
		return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
	}

	/// <summary>
	/// What a new run of the program has: the controller and engine as their constructors leave
	/// them, and the scripts' statics at their initial values.
	/// </summary>
	static void FreshProgram()
	{
		ChessController controller = ChessController.Instance;
		System.Timers.Timer timer = (System.Timers.Timer)Field(controller, "gameTimer");
		if (timer != null)
			timer.Enabled = false;
		// Let a tick that is still running (an AI move) finish before the state is replaced.
		Stopwatch clock = Stopwatch.StartNew();
		while ((bool)Field(controller, "aiIsWorking") && clock.Elapsed.TotalSeconds < 60)
			Thread.Sleep(50);
		Thread.Sleep(300);

		ChessController newController = (ChessController)Activator.CreateInstance(typeof(ChessController), true);
		ChessEngine engine = ChessEngine.Instance;
		engine.CETargetComplete -= newController.engineTargetingComplete;
		engine.CEInCheckChange -= newController.engineCheckChangeState;
		engine.CECheckmateComplete -= newController.engineCheckmateUpdateComplete;
		engine.CEAIHasMove -= newController.engineAIHasMove;
		CopyFields(newController, controller, false);
		CopyFields(Activator.CreateInstance(typeof(ChessEngine), true), engine, true);

		if (statics == null)
		{
			statics = new Dictionary<FieldInfo, object>();
			foreach (Type type in new[] { typeof(Globals), typeof(GameSetup), typeof(GUIScript) })
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
					statics[field] = field.GetValue(null);
		}
		foreach (KeyValuePair<FieldInfo, object> entry in statics)
			entry.Key.SetValue(null, entry.Value is Array ? ((Array)entry.Value).Clone() : entry.Value);
	}

	static Dictionary<FieldInfo, object> statics;

	static void CopyFields(object from, object to, bool keepEvents)
	{
		foreach (FieldInfo field in from.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			if (keepEvents && typeof(Delegate).IsAssignableFrom(field.FieldType))
				continue;
			field.SetValue(to, field.GetValue(from));
		}
	}
}
