using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>The rules the turns rest on, through ChessEngine and ChessController.</summary>
public class RuleTests
{
	static ChessEngine engine = ChessEngine.Instance;

	/// <summary>An empty board with these pieces (type, seat, x, y, id), targeted for seat 0.</summary>
	static void Board(params short[][] pieces)
	{
		Play.Boot();
		engine.resetBoard();
		engine.setKingInCheck(false, false, false, false);
		foreach (short[] p in pieces)
			engine.addPiece(p[0], p[1], new Coord(p[2], p[3]), p[4]);
		engine.activePlayer = 0;
		engine.updateTargeting();
	}

	static short[] P(short type, short seat, short x, short y, short id)
	{
		return new[] { type, seat, x, y, id };
	}

	static List<string> Squares(short pieceID)
	{
		return engine.targetingListForPiece(pieceID).Select(t => t.tPos.x + "," + t.tPos.y).OrderBy(s => s).ToList();
	}

	[Fact]
	public void PieceDefsReadThePieceDataWithFallbackMoveLists()
	{
		PieceDefs defs = PieceDefs.Instance;
		Assert.True(defs.getPieceDef(5).isLeaper);
		Assert.False(defs.getPieceDef(2).isLeaper);
		Assert.Equal(100, defs.getPieceDef(1).aiPointValue);
		Assert.Equal(9, engine.valueForPieceOfType(2));
		Assert.Equal(104, defs.arrayTypeForPiece(1, 2).Count);
		// A queen has no opening or attack list of its own: both fall back to her general moves.
		Assert.Same(defs.arrayTypeForPiece(1, 2), defs.arrayTypeForPiece(0, 2));
		Assert.Same(defs.arrayTypeForPiece(1, 2), defs.arrayTypeForPiece(2, 2));
		Assert.Equal(6, defs.arrayTypeForPiece(0, 6).Count);
		Assert.Equal(3, defs.arrayTypeForPiece(2, 6).Count);
		Assert.True(defs.getPieceDef(6).canPromote);
	}

	/// <summary>A game of four human seats, untimed, seat 0 first, waiting for its first move.</summary>
	static ChessController FourHumanSeats()
	{
		Play.Boot();
		ChessController controller = ChessController.Instance;
		controller.changeGameVars("4111110300");
		controller.viewStartGame();
		Assert.True(Play.Until(() => (short)Play.Field(controller, "gameState") == 13));
		return controller;
	}

	[Fact]
	public void OnlyTheSeatToMoveGetsTargetsForItsStartingPieces()
	{
		FourHumanSeats();
		Assert.Equal(new List<string> { "4,5", "4,6", "5,4", "5,5", "6,4", "6,6" }, Squares(113));
		// The knight leaps, but not into a castle nor onto its own king.
		Assert.Equal(new List<string> { "1,6", "2,5" }, Squares(103));
		Assert.Equal(0, engine.numTargetsForPiece(121));
		Assert.Equal(0, engine.numTargetsForPiece(161));
	}

	[Fact]
	public void EqualScoresShareTheBetterRankInAFreeForAll()
	{
		ChessController controller = FourHumanSeats();
		List<short> scores = (List<short>)Play.Field(controller, "playerScore");
		scores[0] = 25;
		scores[1] = 40;
		scores[2] = 25;
		scores[3] = 10;

		controller.updatePlayerRatings();
		Assert.Equal(new short[] { 1, 2, 2, 4 }, (short[])Play.Field(controller, "playerRatingRank"));
		Assert.Equal(new short[] { 7, 5, 5, 3 }, (short[])Play.Field(controller, "playerRatingVPs"));
	}

	[Fact]
	public void APinnedRookMayOnlyMoveAlongThePinOrCaptureThePinner()
	{
		Board(P(1, 0, 4, 5, 108), P(3, 0, 4, 7, 101), P(3, 1, 4, 10, 121), P(1, 1, 5, 12, 128));

		Assert.Equal(new List<string> { "4,10", "4,6", "4,8", "4,9" }, Squares(101));
		Target capture = engine.targetingListForPiece(101).Single(t => t.tType == 1);
		Assert.Equal(121, capture.tPieceID);
		Assert.Equal(10, capture.tPos.y);
	}

	[Fact]
	public void OfTwoEqualCapturesANormalAiTakesTheOneThatChecks()
	{
		// Both rooks can take a pawn; only the second rook's capture checks Blue's king.
		Board(P(1, 0, 5, 1, 108), P(3, 0, 3, 4, 101), P(3, 0, 10, 3, 102),
			P(6, 1, 3, 9, 130), P(6, 1, 10, 8, 131), P(1, 1, 10, 11, 128));
		ChessController controller = ChessController.Instance;
		List<string> moves = new List<string>();
		ChessEngine.ChessEngineAIEventHandler record = (id, to, w1, w2, attr) => moves.Add(id + " " + to.x + "," + to.y);
		engine.CEAIHasMove -= controller.engineAIHasMove;
		engine.CEAIHasMove += record;
		try
		{
			// An unchecked tie is taken one time in five: five picks rule out chance.
			for (int i = 0; i < 5; i++)
				engine.startAIEngine(2, true, true, false, false);
		}
		finally
		{
			engine.CEAIHasMove -= record;
			engine.CEAIHasMove += controller.engineAIHasMove;
		}
		Assert.Equal(Enumerable.Repeat("102 10,8", 5), moves);
	}

	[Fact]
	public void ASecretPassageLeadsAcrossTheCornerAndCapturesThere()
	{
		// The bishop's diagonal to (1,3) runs through the castle, which it may not enter.
		Board(P(1, 0, 5, 5, 108), P(4, 0, 3, 1, 105));
		Target passage = engine.targetingListForPiece(105).Single(t => t.tPos.x == 1 && t.tPos.y == 3);
		Assert.Equal(0, passage.tType);
		Assert.Equal(1, passage.tAttr);

		Board(P(1, 0, 5, 5, 108), P(4, 0, 3, 1, 105), P(6, 1, 1, 3, 130));
		passage = engine.targetingListForPiece(105).Single(t => t.tPos.x == 1 && t.tPos.y == 3);
		Assert.Equal(1, passage.tType);
		Assert.Equal(130, passage.tPieceID);
		Assert.Equal(1, passage.tAttr);
	}

	[Fact]
	public void OnTheChaosSymbolOnlyPiecesThatUseItMoveFromItsOtherCells()
	{
		Board(P(1, 0, 5, 1, 108), P(3, 0, 6, 6, 101), P(6, 0, 7, 6, 109));

		// The rook on (6,6) also moves from (6,7) of the symbol, and leaves it from there.
		Target offChaos = engine.targetingListForPiece(101).Single(t => t.tPos.x == 9 && t.tPos.y == 7);
		Assert.Equal(2, offChaos.tAttr);
		Assert.Equal(6, offChaos.oPos.x);
		Assert.Equal(7, offChaos.oPos.y);
		// The pawn cannot use the symbol: every move starts from its own cell.
		Assert.NotEmpty(engine.targetingListForPiece(109));
		Assert.All(engine.targetingListForPiece(109), t => Assert.Equal(0, t.tAttr));
		Assert.All(engine.targetingListForPiece(109), t => Assert.True(t.oPos.x == 7 && t.oPos.y == 6));
	}

	[Fact]
	public void HistoryRecordsRoundTripThroughTheirTextOffBoardAndNoPlayerValuesToo()
	{
		History record = new History();
		record.turn = 12;
		record.player = 3;
		record.histType = History.historyType.kKingInCheck;
		record.pieceID = 148;
		record.value1 = 2;
		record.fromPos = new Coord(10, 11);
		record.toPos = new Coord(-1, 0);
		record.waypoint1 = new Coord(7, 7);
		record.waypoint2 = new Coord(0, 0);
		record.fromVal = -1;
		record.toVal = 3;
		record.toVal2 = 2;
		record.fromBool = true;

		string text = record.histToStr();
		Assert.Equal(50, text.Length);
		History back = new History();
		back.stringToHist(text);
		Assert.Equal(History.historyType.kKingInCheck, back.histType);
		Assert.Equal(148, back.pieceID);
		Assert.Equal(-1, back.toPos.x);
		Assert.Equal(-1, back.fromVal);
		Assert.Equal(3, back.toVal);
		Assert.True(back.fromBool);
		Assert.False(back.toBool);
		Assert.Equal(text, back.histToStr());
	}
}
