using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>Game end, review, tools panel, free movement, board camera, exit.</summary>
public class PlayTests
{
	/// <summary>A pawn move for seat 1 (Purple) or 2 (Blue): piece, target, start and end cells.</summary>
	static readonly string[][] pawnMoves = {
		null,
		new[] { "Piece113", "Target0406", "4,4", "4,6" },
		new[] { "Piece130", "Target0108", "1,9", "1,8" } };

	static bool Shown(string panel)
	{
		return Play.Get<UIBistateInteractivePanel>(panel).isShowing;
	}

	/// <summary>Whether the piece object stands on the cell "x,y".</summary>
	static bool At(string piece, string cell)
	{
		string[] xy = cell.Split(',');
		Vector3 expected = Globals.xyToPosition(new Vector2(float.Parse(xy[0]), float.Parse(xy[1])));
		Vector3 actual = Play.Find(piece).transform.position;
		return (expected - actual).magnitude < 0.01f;
	}

	/// <summary>A history record that moves a piece from one cell to another, in turn 1.</summary>
	static string MoveRecord(short pieceID, short fromX, short fromY, short toX, short toY)
	{
		History record = new History();
		record.turn = 1;
		record.pieceID = pieceID;
		record.fromPos = new Coord(fromX, fromY);
		record.toPos = new Coord(toX, toY);
		record.waypoint1 = new Coord(fromX, fromY);
		record.waypoint2 = new Coord(0, 0);
		return record.histToStr();
	}

	/// <summary>
	/// A saved three-seat game, Purple to move, in which Blue has only its king, on (0,7), and
	/// Purple's pieces stand where the records put them; loaded in the full edition.
	/// </summary>
	static void LoadBlueKingAlone(params string[] purple)
	{
		string data = Directory.CreateTempSubdirectory("game").FullName;
		List<string> save = new List<string> { "2026-12-14 10:00", "070030", "3111100530", "0", "0 0 0 0", "0 0 0 0", "True True True False" };
		short[][] blueStarts = { new short[] { 0, 10 }, new short[] { 3, 13 }, new short[] { 0, 9 }, new short[] { 4, 13 },
			new short[] { 1, 10 }, new short[] { 3, 12 }, new short[] { 2, 10 }, null, new short[] { 3, 10 }, new short[] { 1, 9 },
			new short[] { 2, 9 }, new short[] { 3, 9 }, new short[] { 4, 9 }, new short[] { 4, 10 }, new short[] { 4, 11 }, new short[] { 4, 12 } };
		for (short id = 121; id <= 136; id++)
			if (id != 128)
				save.Add(MoveRecord(id, blueStarts[id - 121][0], blueStarts[id - 121][1], -1, 0));
		save.Add(MoveRecord(128, 3, 11, 0, 7));
		save.AddRange(purple);
		File.WriteAllLines(Path.Combine(data, "game0.txt"), save);

		Play.FullEdition(data);
		Play.Do("press LoadGame");
		Play.PressSlot(0);
		Assert.True(Play.Until(() => Application.loadedLevelName == "Scene0" && Play.Shown("rewindButtonPanel")));
		Assert.True(At("Piece128", "0,7"));
	}

	[Fact]
	public void CheckmateRunsTheDeathKnellScoresTheKingAndTakesTheSeatOut()
	{
		// Purple's rooks on (4,10) and (1,5): the rook to (0,10) mates.
		LoadBlueKingAlone(MoveRecord(101, 0, 3, 4, 10), MoveRecord(102, 3, 0, 1, 5));
		Play.Move("Piece101", "Target0010");
		Assert.True(Play.Until(() => Play.Log.Contains("Piece128 - SetPlayerInCheck - 100")));
		Assert.True(Play.Until(() => Play.Get<AudioSource>("deathKnellAudio").isPlaying));
		Assert.Equal(6f, Play.Find("KingSpot").transform.position.y);
		Assert.False(Play.Get<PieceScript>("Piece128").isAttackable);
		Assert.True(Play.Until(() => Play.Get<PieceScript>("Piece128").isAttackable));

		// The mating seat scores the king; the mated seat's pieces leave and it is out.
		Assert.True(Play.Until(() => Play.Text("scoreTexts0") == "Score 010  Kings 1"));
		Assert.Equal("Score 000  Kings 0  Out", Play.Text("scoreTexts1"));
		Assert.True(Play.Until(() => Play.Find("Piece128").transform.position.y < -2f));
		Assert.NotNull(Play.Find("Graveyard010"));
		// Green is next, with a move timer shortened for two seats left.
		Assert.True(Play.Until(() => Play.Seat() == 3 && Play.Log.Contains("ResetMoveTimer - 65")));
	}

	[Fact]
	public void AStalematedSeatLeavesWithNoOneCreditedAndPlayGoesOn()
	{
		// The rook to (4,8) leaves Blue's king no move, but not in check: the column is free.
		LoadBlueKingAlone(MoveRecord(101, 0, 3, 4, 10), MoveRecord(102, 3, 0, 1, 5), MoveRecord(105, 3, 1, 3, 9));
		Play.Move("Piece101", "Target0408");
		Assert.True(Play.Until(() => Play.Seat() == 3));
		Assert.Contains("DoDeathKnell - 0007128-1", Play.Log);
		Assert.Equal("Score 000  Kings 0  Out", Play.Text("scoreTexts1"));
		Assert.Equal("Score 000  Kings 0", Play.Text("scoreTexts0"));
		Assert.Null(Play.Find("Graveyard010"));
		// Green moves, and the turn comes back to Purple.
		Play.Move("Piece153", "Target0907");
		Assert.Equal(1, Play.Seat());
	}

	[Fact]
	public void TheTurnLimitEndsTheGameWithVictoryAndTheBigScoreboard()
	{
		Play.ToSetup();
		Play.Seats(2, 2, 0, 0);
		Play.StartLocalGame();

		Assert.True(Play.Until(() => Shown("bigScoreboard"), 120));
		Assert.Equal("Turn 20/20", Play.Text("turnText"));
		Assert.Contains("PlayEndGame", Play.Log);
		Assert.True(Play.Get<AudioSource>("endGameAudio").isPlaying);
		Assert.True(Play.Find("p1EndGameEffect(Clone)") != null || Play.Find("p2EndGameEffect(Clone)") != null);
		Assert.True(Shown("page0"));
		// Rows go by rating: the higher score first with rank 1; a tie shares the better rank.
		Match first = Regex.Match(Play.Text("bigScoreboardRows0"), "Player \\d  Score (\\d{3})  Kings 0  Alive  Rank 1  Points \\d\\d");
		Match second = Regex.Match(Play.Text("bigScoreboardRows1"), "Score (\\d{3})  Kings 0  Alive  Rank (\\d)");
		Assert.True(first.Success && second.Success);
		int lead = int.Parse(first.Groups[1].Value) - int.Parse(second.Groups[1].Value);
		Assert.True(lead >= 0);
		Assert.Equal(lead == 0 ? "1" : "2", second.Groups[2].Value);
	}

	[Fact]
	public void ReviewStepsThroughWholeTurnsAndPlayResumesAtTheEnd()
	{
		Play.TwoSeatGame();
		string[] first = pawnMoves[Play.Seat()];
		string[] second = pawnMoves[3 - Play.Seat()];
		Play.Move(first[0], first[1]);
		Play.Move(second[0], second[1]);

		Play.Do("press RewindMove");
		Assert.True(Play.Until(() => At(second[0], second[2]) && At(first[0], first[3])));
		Assert.True(Shown("forwardButtonPanel"));
		Play.Do("press RewindMove");
		Assert.True(Play.Until(() => At(first[0], first[2])));
		Assert.False(Shown("rewindButtonPanel"));
		// Review only shows the past: the engine keeps the position.
		Assert.Equal(first[3], Play.Square(short.Parse(first[0].Substring(5))));

		Play.Do("press ForwardMove");
		Assert.True(Play.Until(() => At(first[0], first[3]) && At(second[0], second[2])));
		Play.Do("press GoToEnd");
		Assert.True(Play.Until(() => At(second[0], second[3])));
		Assert.False(Shown("forwardButtonPanel"));
		Play.Do("press GoToStart");
		Assert.True(Play.Until(() => At(first[0], first[2]) && At(second[0], second[2])));
		Play.Do("press GoToEnd");
		Assert.True(Play.Until(() => At(first[0], first[3]) && At(second[0], second[3])));

		Play.Move(first[0] == "Piece113" ? "Piece112" : "Piece131", first[0] == "Piece113" ? "Target0305" : "Target0208");
	}

	[Fact]
	public void TheToolsPanelShowsPagesChangesSeatsAtTurnEndAndHasASecretPage()
	{
		Play.TwoSeatGame();
		Play.Do("press ToggleToolsPanel");
		Assert.True(Shown("toolsPanel"));
		Assert.True(Shown("page0"));
		Play.Do("press ShowPage2");
		Assert.True(Shown("page2"));
		Assert.False(Shown("page0"));

		int first = Play.Seat();
		Play.Do("press IncP" + (3 - first) + "Controller");
		Assert.EndsWith("Player " + (3 - first) + " [#FFFFFF]Easy", Play.Get<UIButton>("p" + (3 - first) + "CB").Text);
		Assert.DoesNotContain("AI Has Move", Play.Log);
		Play.Move(pawnMoves[first][0], pawnMoves[first][1]);
		// The other seat is now played by the AI, and it is the first seat's turn again.
		Assert.True(Play.Until(() => Play.Log.Contains("AI Has Move") && Play.Seat() == first));

		Play.Do("press ToggleToolsPanel");
		Play.Do("press ToggleToolsPanel");
		Assert.False(Shown("page1"));
		foreach (string press in new[] { "1", "1", "2", "1" })
			Play.Do("press ControllerPress" + press);
		Assert.True(Shown("page1"));
	}

	[Fact]
	public void FreeMovementLetsAPieceGoAnywhereAndStopsCheckmateScoring()
	{
		Play.TwoSeatGame();
		Play.Do("press SetMovement");
		Assert.Equal("Free", Play.Get<UIButton>("moveButton").Text);
		int checks = Regex.Matches(Play.Log, "Checkmate update complete").Count;
		int first = Play.Seat();
		Play.Move(pawnMoves[first][0], pawnMoves[first][1]);

		// A rook still walled in by its own pieces may now go to the middle of the board.
		string rook = first == 1 ? "Piece121" : "Piece101";
		Play.Move(rook, "Target0707");
		Assert.Equal("7,7", Play.Square(short.Parse(rook.Substring(5))));
		Assert.Equal(checks, Regex.Matches(Play.Log, "Checkmate update complete").Count);

		// The next game is checked again, and its first press turns free movement on.
		Play.Do("press EndGame");
		Assert.True(Play.Until(() => Application.loadedLevelName == "GameSetup" && Play.Find("Piece101") != null));
		Play.StartLocalGame();
		Assert.True(Play.Until(() => Play.Seat() != 0));
		first = Play.Seat();
		Play.Move(pawnMoves[first][0], pawnMoves[first][1]);
		Assert.True(Regex.Matches(Play.Log, "Checkmate update complete").Count > checks);
		Play.Do("press SetMovement");
		Assert.Equal("Free", Play.Get<UIButton>("moveButton").Text);
	}

	[Fact]
	public void TheBoardTurnsToAPlayerOrWithADragAndTheSetupCameraOrbits()
	{
		Play.ToSetup();
		Transform setupCamera = Play.Find("mainCamera").transform;
		Vector3 before = setupCamera.position;
		Play.Wait(2f);
		Assert.True((setupCamera.position - before).magnitude > 0.5f);
		Assert.Equal(before.y, setupCamera.position.y, 3);
		Play.Seats(1, 1, 0, 0);
		Play.Do("press StartLocalGame");
		Play.Wait(0.5f);
		Assert.True(setupCamera.position.y > before.y + 0.3f);
		Assert.True(Play.Until(() => Application.loadedLevelName == "Scene0" && Play.Text("turnText") != ""));

		Transform camera = Play.Find("mainCamera").transform;
		Play.Do("tap Home_2");
		Play.Wait(2.5f);
		Assert.Equal(-13.9f, camera.position.x, 1);
		Assert.Equal(13.93f, camera.position.z, 1);

		Play.Do("drag 300 400 600 420");
		Play.Wait(0.4f);
		Vector3 dragged = camera.position;
		Assert.True((dragged - new Vector3(-13.9f, dragged.y, 13.93f)).magnitude > 1f);
		Play.Wait(0.5f);
		Assert.True((camera.position - dragged).magnitude > 0.05f);
	}

	[Fact]
	public void EndGameFadesTheMusicAndReturnsToTheSetupScreenWithItsPreview()
	{
		Play.TwoSeatGame();
		AudioSource music = Play.Get<AudioSource>("Soundtrack");
		Play.Wait(3f);
		float volume = music.volume;
		Play.Do("press EndGame");
		Play.Wait(0.5f);
		Assert.True(music.volume < volume / 2);
		Assert.True(Play.Until(() => Application.loadedLevelName == "GameSetup"));
		int moves = Regex.Matches(Play.Log, "AI Has Move").Count;
		Assert.True(Play.Until(() => Regex.Matches(Play.Log, "AI Has Move").Count > moves + 2));
	}
}
