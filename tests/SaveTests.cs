/*
 * Tests saving and loading games across the lite and full editions, each test writing into its own
 * fresh temporary data folder. Games are started or loaded through the Play helpers, and the
 * results are read back from the labels under each LoadSlotN object: name, last turn, date and
 * time, and an over mark. The folder must be passed to ToSetup or FullEdition before seats are
 * chosen, so that saves land where the test then looks for game files.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Save, load, online buttons, behind the lite check.</summary>
public class SaveTests
{
	/// <summary>
	/// Reads the text of a label under a load slot, such as "LoadSlot2/LoadLastTurn".
	/// </summary>
	static string Slot(int slot, string label)
	{
		return Play.Text("LoadSlot" + slot + "/" + label);
	}

	static UIButton SlotButton(int slot)
	{
		return Play.Get<UIButton>("LoadSlot" + slot + "/LoadSlotButton");
	}

	/// <summary>Purple and Blue have each moved a pawn, and Purple has taken Blue's.</summary>
	static void PurpleCaptures()
	{
		Play.Seats(1, 1, 0, 0);
		Play.StartLocalGame();
		Assert.True(Play.Until(() => Play.Seat() != 0));
		// If Blue starts, it moves a pawn first, so the next three moves always run Purple, Blue,
		// Purple, and the turn ends on Blue (seat 2).
		if (Play.Seat() == 2)
			Play.Move("Piece130", "Target0108");
		Play.Move("Piece113", "Target0406");
		Play.Move("Piece132", "Target0307");
		// Pressing the enemy piece as the target makes Purple's pawn capture Blue's.
		Play.Move("Piece113", "Piece132");
	}

	[Fact]
	public void AGameIsSavedIntoASlotAndAUsedSlotAsksForOverwrite()
	{
		string data = Directory.CreateTempSubdirectory("game").FullName;
		Play.ToSetup(data);
		Play.Seats(1, 1, 0, 0);
		Play.StartLocalGame();
		Play.Do("press SaveGameButton");
		Play.Do("press LoadSlot0/LoadSlotButton");
		Play.Do("press Overwrite");
		Assert.False(Play.Shown("page3"));
		// In the lite edition the whole save sequence writes no game file and leaves page3 closed.
		Assert.Empty(Directory.GetFiles(data, "game*"));

		Play.FullEdition(data);
		Play.Seats(1, 1, 0, 0);
		Play.StartLocalGame();
		Assert.True(Play.Until(() => Play.Seat() != 0));
		Play.Move(Play.Seat() == 1 ? "Piece113" : "Piece130", Play.Seat() == 1 ? "Target0406" : "Target0108");
		Play.Do("press SaveGameButton");
		Assert.True(Play.Shown("page3"));
		Assert.True(Play.Until(() => Slot(4, "LoadName") == "Empty Slot"));
		// A slot not yet used shows last turn 0.
		Assert.Equal("0", Slot(2, "LoadLastTurn"));

		Play.PressSlot(2);
		Assert.True(Play.Until(() => Slot(2, "LoadName") == "Dark Sea, Dark Skies"));
		Assert.Equal("1", Slot(2, "LoadLastTurn"));
		Assert.Matches("^\\d{4}-\\d\\d-\\d\\d \\d\\d:\\d\\d$", Slot(2, "LoadDateTime"));
		Assert.True(File.Exists(Path.Combine(data, "game2.txt")));

		Play.Move(Play.Seat() == 1 ? "Piece113" : "Piece130", Play.Seat() == 1 ? "Target0406" : "Target0108");
		// Overwrite stays disabled until a used slot is pressed, and pressing the slot alone
		// changes nothing: the slot still reads 1 after half a second.
		Assert.False(Play.Get<UIButton>("Overwrite").controlIsEnabled);
		Play.PressSlot(2);
		Assert.True(Play.Get<UIButton>("Overwrite").controlIsEnabled);
		Play.Wait(0.5f);
		Assert.Equal("1", Slot(2, "LoadLastTurn"));
		Play.Do("press Overwrite");
		Assert.True(Play.Until(() => Slot(2, "LoadLastTurn") == "2"));
		Assert.False(Play.Get<UIButton>("Overwrite").controlIsEnabled);
	}

	[Fact]
	public void ALoadedGameOpensOnTheSavedPositionAndPlayGoesOn()
	{
		string data = Directory.CreateTempSubdirectory("game").FullName;
		Play.FullEdition(data);
		PurpleCaptures();
		string turn = Play.Text("turnText");
		Play.Do("press SaveGameButton");
		Play.PressSlot(0);
		// Waits until slot 0 shows a real turn, which means the save has been written.
		Assert.True(Play.Until(() => Slot(0, "LoadLastTurn") != "0" && Slot(0, "LoadLastTurn") != ""));

		// The lite edition cannot load it.
		Play.ToSetup(data);
		Assert.False(Play.Get<UIButton>("LoadGame").controlIsEnabled);
		Play.Do("press LoadGame");
		Play.Do("press LoadSlot0/LoadSlotButton");
		// Until with a three-second limit returning false shows that Scene0 never loads.
		Assert.False(Play.Until(() => Application.loadedLevelName == "Scene0", 3));

		Play.FullEdition(data);
		Play.Do("press LoadGame");
		Assert.True(Play.Shown("loadGamePanel"));
		Assert.True(Play.Until(() => Slot(0, "LoadName") == "Dark Sea, Dark Skies"));
		// Slot 1 was never saved to, so its button is disabled.
		Assert.False(SlotButton(1).controlIsEnabled);
		Play.PressSlot(0);
		// The staged restore ends by offering the rewind button.
		Assert.True(Play.Until(() => Application.loadedLevelName == "Scene0" && Play.Shown("rewindButtonPanel")));
		Assert.Equal(2, Play.Seat());

		Assert.Equal("3,7", Play.Square(113));
		// The captured pawn is off the board, with a negative x.
		Assert.True(ChessEngine.Instance.positionForPiece(132).x < 0);
		Assert.True(Play.Until(() => Play.Find("Piece113").transform.position.x == Globals.xyToPosition(new Vector2(3, 7)).x));
		Assert.NotNull(Play.Find("Graveyard000"));
		// The capture scored one point for one of the two seats, whichever it was.
		Assert.Contains("Score 001", Play.Text("scoreTexts0") + Play.Text("scoreTexts1"));
		Assert.Equal(turn, Play.Text("turnText"));
		Play.Move("Piece131", "Target0208");
		Assert.Equal(1, Play.Seat());
	}

	[Fact]
	public void AFinishedGameOpensInReview()
	{
		string data = Directory.CreateTempSubdirectory("game").FullName;
		Play.FullEdition(data);
		Play.Seats(2, 2, 0, 0);
		Play.Do("press EditRules");
		Play.Do("press cbTurns5");
		Play.Do("press RulesDone");
		Play.StartLocalGame();
		// Both seats are AI-played, so the game runs on its own until the big scoreboard appears.
		Assert.True(Play.Until(() => Play.Shown("bigScoreboard"), 300));
		Play.Do("press SaveGameButton");
		Play.PressSlot(3);
		// The over mark "X" is set on a slot that holds a finished game.
		Assert.True(Play.Until(() => Slot(3, "LoadGameIsOver") == "X"));

		Play.FullEdition(data);
		Play.Do("press LoadGame");
		Play.PressSlot(3);
		Assert.True(Play.Until(() => Application.loadedLevelName == "Scene0" && Play.Shown("forwardButtonPanel")));
		// The board opens at the start; forward steps through the game.
		Play.Do("press ForwardMove");
		Assert.True(Play.Until(() => Play.Text("turnText") == "Turn 1/20"));
		Play.Do("press GoToEnd");
		Assert.True(Play.Until(() => Play.Text("turnText") == "Turn 20/20"));
		Assert.False(Play.Shown("forwardButtonPanel"));
	}

	[Fact]
	public void OnlineButtonsReachTheServiceStandInWhichHasNoSignedInPlayer()
	{
		Play.ToSetup();
		Play.Do("press Authenticate");
		Play.Wait(0.5f);
		// In the lite edition, pressing Authenticate never logs a sign-in.
		Assert.DoesNotContain("LocalPlayerAuthenticated", Play.Log);

		Play.FullEdition(null);
		Assert.True(Play.Get<UIButton>("Authenticate").controlIsEnabled);
		Play.Do("press Authenticate");
		Assert.True(Play.Until(() => Play.Log.Contains("GUI - LocalPlayerAuthenticated - ")));
		Assert.Equal("", Globals.localPlayerID);
		Assert.False(Play.Get<UIButton>("JoinOnlineTBGame").controlIsEnabled);
		Assert.False(Play.Get<UIButton>("Leaderboard").controlIsEnabled);
		Assert.False(Play.Get<UIButton>("Achievements").controlIsEnabled);
	}
}
