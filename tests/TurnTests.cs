/*
 * Drives Scene0 through the Play helper: each test starts a game, moves by tapping pieces and
 * targets or pressing buttons, then polls with Play.Until for the scene to settle before checking
 * seats, squares, panels, text and the engine's piece data. PurpleMoves brings a game to a set
 * position by replaying scripted moves for the seat other than 2 and answering each seat-2 turn
 * from a second list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>Turns in Scene0, human and AI.</summary>
public class TurnTests
{
	/// <summary>Plays the purple moves in order, Blue answering with its own, until Purple is to move.</summary>
	static void PurpleMoves(string[][] purple, string[][] blue)
	{
		// p and b walk the two lists, so blue needs one entry for every seat-2 turn, including an
		// opening one if seat 2 starts and a final one after the last purple move.
		int p = 0, b = 0;
		while (p < purple.Length)
		{
			if (Play.Seat() == 2)
			{
				Play.Move(blue[b][0], blue[b][1]);
				b++;
			}
			else
			{
				Play.Move(purple[p][0], purple[p][1]);
				p++;
			}
		}
		// The loop ends right after a purple move, so one more blue move here leaves Purple to
		// move.
		if (Play.Seat() == 2)
			Play.Move(blue[b][0], blue[b][1]);
	}

	static bool Shown(string panel)
	{
		return Play.Get<UIBistateInteractivePanel>(panel).isShowing;
	}

	[Fact]
	public void AHumanSelectsMovesCancelsAndConfirms()
	{
		Play.TwoSeatGame();
		// Seat 2 may start; one blue move lets the test begin from seat 1.
		if (Play.Seat() == 2)
			Play.Move("Piece130", "Target0108");
		Assert.Equal(1, Play.Seat());

		// An enemy piece tapped with nothing selected does nothing, and play goes on.
		Play.Do("tap Piece131");
		Play.Select("Piece113");
		Assert.True(Play.Until(() => Play.Find("Target0406") != null));
		Play.Do("tap Target0406");
		Assert.True(Play.Until(() => Shown("moveConfirmPanel")));
		// Only z is compared: the tapped piece is shown on row 6 before the move is confirmed.
		float row6 = Globals.xyToPosition(new Vector2(4, 6)).z;
		Assert.True(Play.Until(() => Play.Find("Piece113").transform.position.z == row6));

		Play.Do("press CancelButton");
		// Cancel hides the panel and sends the piece back below z -2 while it stays selected and
		// its square is unchanged.
		Assert.True(Play.Until(() => !Shown("moveConfirmPanel") && Play.Find("Piece113").transform.position.z < -2f));
		Assert.True(Play.Get<PieceScript>("Piece113").isSelected);
		Assert.Equal("4,4", Play.Square(113));

		Play.Do("tap Target0406");
		Assert.True(Play.Until(() => Shown("moveConfirmPanel")));
		Play.Do("press ConfirmButton");
		Assert.True(Play.Until(() => Play.Seat() == 2));
		Assert.Equal("4,6", Play.Square(113));
		Assert.True(Shown("rewindButtonPanel"));

		Play.Move("Piece131", "Target0208");
		Assert.Equal(1, Play.Seat());
		Assert.Equal("Turn 2/20", Play.Text("turnText"));
	}

	[Fact]
	public void ACaptureSendsTheEnemyToTheGraveyardAndScoresItsValue()
	{
		Play.TwoSeatGame();
		PurpleMoves(new[] { new[] { "Piece113", "Target0406" } },
			new[] { new[] { "Piece132", "Target0307" }, new[] { "Piece130", "Target0108" } });

		Play.Select("Piece113");
		Assert.True(Play.Until(() => Play.Get<PieceScript>("Piece132").isAttackable));
		Play.Move("Piece113", "Piece132");

		Assert.Equal("3,7", Play.Square(113));
		// The engine gives a captured piece a position with negative x.
		Assert.True(ChessEngine.Instance.positionForPiece(132).x < 0);
		Assert.True(Play.Until(() => Play.Find("Piece132").transform.position.y < -2f));
		Assert.False(Play.Find("Piece132").collider.enabled);
		Assert.NotNull(Play.Find("Graveyard000"));
		Assert.Contains("Score 001", Play.Text("scoreTexts0") + Play.Text("scoreTexts1"));
	}

	[Fact]
	public void AiSeatsMakeOneMoveATurnAndCapture()
	{
		Play.ToSetup();
		Play.Seats(2, 2, 0, 0);
		Play.StartLocalGame();

		// The second argument gives AI play a longer limit, 240, to reach a first capture.
		Assert.True(Play.Until(() => Play.Text("scoreTexts0") != "Score 000  Kings 0" || Play.Text("scoreTexts1") != "Score 000  Kings 0", 240));
		Assert.Contains("AddGraveyardPiece", Play.Log);
		// The seats take turns, one move each.
		List<string> turns = Regex.Matches(Play.Log, "Current Player Turn = (\\d)").Select(m => m.Groups[1].Value).ToList();
		Assert.True(turns.Count > 4);
		for (int i = 1; i < turns.Count; i++)
			Assert.NotEqual(turns[i - 1], turns[i]);
		// Exactly one "AI Has Move" line per turn line.
		Assert.Equal(turns.Count, Regex.Matches(Play.Log, "AI Has Move").Count);
	}

	[Fact]
	public void APawnOnItsPromotionLineBecomesThePieceTheUserPicks()
	{
		Play.TwoSeatGame();
		// Four blue moves cover a possible opening seat-2 move plus one after each of the three
		// purple moves.
		PurpleMoves(new[] { new[] { "Piece113", "Target0606" }, new[] { "Piece113", "Target0808" }, new[] { "Piece113", "Target0909" } },
			new[] { new[] { "Piece130", "Target0108" }, new[] { "Piece131", "Target0208" }, new[] { "Piece132", "Target0308" }, new[] { "Piece133", "Target0408" } });

		Play.Select("Piece113");
		Assert.True(Play.Until(() => Play.Find("Target1010") != null));
		Play.Do("tap Target1010");
		Assert.True(Play.Until(() => Shown("moveConfirmPanel")));
		Play.Do("press ConfirmButton");
		Assert.True(Play.Until(() => Play.Find("Promote1").renderer.enabled));
		Assert.True(Play.Find("Promote1").collider.enabled);

		Play.Do("tap Promote1");
		Assert.True(Play.Until(() => Play.Seat() == 2));
		// Picking Promote1 gives type 3, drawn with the rook3 mesh.
		Assert.Equal(3, ChessEngine.Instance.typeForPiece(113));
		Assert.Equal("rook3", Play.Find("Piece113").GetComponent<MeshFilter>().mesh.name);
		Assert.False(Play.Find("Promote1").renderer.enabled);
		// Play goes on after the change.
		Play.Move("Piece135", "Target0511");
		Assert.Equal(1, Play.Seat());
	}

	[Fact]
	public void WhenTheMoveTimerRunsOutAPendingMoveIsConfirmedElseARandomOneIsMade()
	{
		Play.TwoSeatGame();
		int first = Play.Seat();
		string piece = first == 1 ? "Piece113" : "Piece130";
		Play.Select(piece);
		Play.Do("tap " + (first == 1 ? "Target0406" : "Target0108"));
		Assert.True(Play.Until(() => Shown("moveConfirmPanel")));
		Play.Wait(10f);
		// After 10 seconds the timer shows between 55 and 70.
		Assert.InRange(int.Parse(Play.Text("moveTimerText")), 55, 70);
		Assert.True(Play.Until(() => Play.Seat() == 3 - first, 120));
		// The piece number is the name after "Piece", so "Piece113" gives 113.
		Assert.Equal(first == 1 ? "4,6" : "1,8", Play.Square((short)int.Parse(piece.Substring(5))));

		// The next seat makes no move: one is made for it.
		int second = 3 - first;
		// piecePlayer counts from 0, so seat s is piecePlayer s - 1.
		Dictionary<short, string> before = ChessEngine.Instance.thePieces.Where(p => p.Value.piecePlayer == second - 1)
			.ToDictionary(p => p.Key, p => Play.Square(p.Key));
		Assert.True(Play.Until(() => Play.Seat() == first, 120));
		// Exactly one of that seat's pieces changed square.
		Assert.Single(before, p => Play.Square(p.Key) != p.Value);
	}
}
