using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>The intro, the setup table, the preview and starting a local game.</summary>
public class SetupTests
{
	[Fact]
	public void TheIntroRunsItsTitleSequenceThenLoadsTheSetupScreen()
	{
		Play.Boot();
		Play.Wait(10f);
		Assert.Equal("Intro", Application.loadedLevelName);
		Assert.Contains("Received Title Pref = 1", Play.Log);
		Assert.Equal(0f, Play.Find("brilenor").renderer.material.color.a);
		Play.Wait(4.5f);
		Assert.Equal("GameSetup", Application.loadedLevelName);
	}

	[Fact]
	public void SeatsTeamsAndColoursChangeTheTableAndRestartThePreview()
	{
		Play.ToSetup();
		Assert.Equal("Lords of War", Play.Text("theGameName"));

		Play.SetSeat(1, 0);
		Assert.Equal("The Keep of the Underland", Play.Text("theGameName"));
		Assert.Equal("3 Players - Triangle of Power", Play.Text("theGameType"));
		Assert.False(Play.Find("Piece101").renderer.enabled);
		Assert.True(Play.Until(() => !ChessEngine.Instance.thePieces.ContainsKey(101) && ChessEngine.Instance.thePieces.ContainsKey(121)));

		Play.SetSeat(1, 1);
		Play.Do("press stitch5");
		Assert.Equal("Enemies United", Play.Text("theGameName"));
		Assert.True(Play.Find("flag1").renderer.enabled);
		Assert.Equal("GreenPurpleMat", Play.Find("flag1").renderer.material.name);

		Play.Do("press ToggleColors");
		Assert.Equal("Unnatural Allies", Play.Text("theGameName"));
		Assert.Equal(3, Globals.gameVariation);
		Assert.Equal(1, Play.Get<UIStateToggleBtn>("stitch1").StateNum);
		Assert.True(Play.Until(() => Play.Log.Contains("Received ChangeGameVars 4333339")));
	}

	[Fact]
	public void ThePreviewLetsTheAiPlayEverySeatMoveAfterMove()
	{
		Play.ToSetup();
		// A table change while a captured piece still rises to its graveyard: the next preview
		// plays on and a game still starts.
		Assert.True(Play.Until(() => Play.Log.Contains("AddGraveyardPiece"), 240));
		Play.Do("press stitch5");
		// Frames in real time, as the start runs them, while the preview is reset.
		for (int frame = 0; frame < 60; frame++)
		{
			Host.Frame();
			System.Threading.Thread.Sleep(33);
		}
		int moves = Regex.Matches(Play.Log, "AI Has Move").Count;
		Assert.True(Play.Until(() => Regex.Matches(Play.Log, "AI Has Move").Count >= System.Math.Max(9, moves + 3), 120));
		for (int seat = 0; seat < 4; seat++)
			Assert.Contains("Current Player Turn = " + seat, Play.Log);
		Play.StartLocalGame();
		Assert.DoesNotContain("Exception", Play.Log);
	}

	[Fact]
	public void StartingALocalGameOpensTheBoardWithTheChosenSeats()
	{
		Play.ToSetup();
		Play.Seats(1, 0, 1, 0);
		Assert.Equal("Natural Enemies", Play.Text("theGameName"));

		Play.StartLocalGame();
		Assert.Equal("Turn 1/20", Play.Text("turnText"));
		// The lite edition's world, set from the game variables of a two-seat game.
		Assert.Equal(-18f, Play.Find("skySphere").transform.position.y);
		Assert.Null(Play.Find("energyBeam"));
		Assert.DoesNotContain("Exception in", Play.Log);
		Assert.NotNull(Play.Find("Piece101"));
		Assert.NotNull(Play.Find("Piece156"));
		Assert.Null(Play.Find("Piece121"));
		Assert.Null(Play.Find("Piece161"));
		Vector3 rook = Globals.xyToPosition(new Vector2(0f, 3f));
		Assert.Equal(rook.z, Play.Find("Piece101").transform.position.z);

		// The seat to move has its movable pieces targeted and is named by the indicator.
		Assert.True(Play.Until(() => Play.Text("playerIndicator") != ""));
		bool purple = Play.Text("playerIndicator") == "Player 1 to move";
		Assert.Equal(purple ? "Player 1 to move" : "Player 3 to move", Play.Text("playerIndicator"));
		Assert.True(Play.Until(() => Play.Get<PieceScript>(purple ? "Piece113" : "Piece153").isTargeted));
		Assert.False(Play.Get<PieceScript>(purple ? "Piece153" : "Piece113").isTargeted);
	}
}
