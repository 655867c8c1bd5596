using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using UnityEngine;

/// <summary>
/// Singleton that drives the game: owns turn state, move history and scores, and reports every view
/// change as an (object, method, message) text triple through CCEvent. Engine callbacks and the 200
/// ms timer loop both write the same fields with no locking, so state changes depend on the order
/// those callbacks happen to run.
/// </summary>
public sealed class ChessController
{
    // This is a singleton implementation
    private static readonly ChessController instance = new ChessController();
	
	public delegate void ChessControllerEventHandler(string theObject, string theMethod, string theMessage);
	public event ChessControllerEventHandler CCEvent;
	
	ChessEngine theEngine = ChessEngine.Instance;
	
	List<short> playerScore;
	
	short[] gGameLengthArray = {0, 90, 60, 40, 30, 20, 5};
	short[] gTurnLengthArray = {0, 120, 60, 75, 30, 15};
	bool[] gTurnProgArray = {false, false, false, true, false, false};
	
	List<History> playHistory = new List<History>();
	List<History> restoreHistory = new List<History>();
	List<string> savedGame;		// a loaded game, taken up by the next preInitGame
	
	string lastTargetingString;
	
	Coord nPt = new Coord(0,0);

	System.Timers.Timer gameTimer;

	List<TouchEvent> touchStack = new List<TouchEvent>();
	List<TouchEvent> lastSequence = new List<TouchEvent>();

	
	// Preferences
	short prefPieceQuality;
	float prefMusicVol;
	float prefSFXVol;
	bool  prefShowEnvEffects;
	bool  prefShowTitleScreen;
	bool  gotoGameplayImmediate;
	short prefShowGettingStarted;
	bool  loadGameFromDisk;
	bool  gameLoadedFromDisk;
	bool  gameRestoring;
	bool  catchingUpMissedTurns;
	short gameRestoreStage;
	
	// Game Vars
	short hardwareType;

	short numPlayers;
	short holdPlayers;
	short gameVariation;
	short holdVariation;
	short isOnlinePlayer;
	short holdOnline;
	short holdP1Type;
	short holdP2Type;
	short holdP3Type;
	short holdP4Type;
	
	short gameLength;
	short holdGameLengthVar;
	short turnLength;
	short holdTurnLengthVar;
	bool  tlProgressive;
	
	short startingPos;
	short holdStartingPos;

	bool lookingForOnlineGame;
	bool isTurnBasedGame;
	
	bool[]  playerSeated = new bool[4];
	bool[]  stillAlive   = new bool[4];
	
	short[] playerController     = new short[4]; // 0 - local user, 1 - local AI, 2 - remote user
	short[] playerControllerTemp = new short[4];
	
	short[] scoringMap = new short[4]; // maps the player to the scoring engine; value is which scoring block they use
	short[] playerMap  = new short[4]; // maps a scoring engine to a player; value is which player is using it
	short[] numKings   = new short[4];

	// Player Scores for Rating
	int[]   playerRatingScore    = new int[4];
	short[] playerRatingRank     = new short[4];
	short[] playerRatingVPs      = new short[4];
	short[] playerRatingPlayer   = new short[4];    // calc from scoringMap[] (reverse)
	short[] playerRatingPosition = new short[4];  // the player's name (0-3), including bye entries as -1
	
	short[] playerPieceCapture = new short[72];  // array of piece captures by position
	
	// This is the "dump" for all History records
	Coord lastMoveFrom     = new Coord( -1, -1);
	Coord lastMoveTo       = new Coord( -1, -1);
	Coord lastWaypoint1    = new Coord( -1, -1);
	Coord lastWaypoint2    = new Coord( -1, -1);
	short lastMovePiece;
	short lastCapturePiece;
	short lastMoveEffect;
	
	// other stuff
	
	Coord promoteLoc;
	
	bool aiIsWorking;
	bool aiEnabled;
	bool aiInterrupt;
	
	bool inPromotion;
	bool doingHousekeeping;
	bool presentMoveConfirm;
	bool inDemoMode;
	
	bool resetGame = false;
	bool awaitingReset = false;
	
	bool fmHasBeenUsed;
	
	bool inReview;
	short noUpdateCounter;
	
	bool turnTimeout;
	bool endGame;
	bool scoresReported;
	short movementType { get { return theEngine.movementType; } set { theEngine.movementType = value; } }
	
	short turnCounter;
	short gameState;
	short playerTurn;
	short mdPlayerTurn;
	
	short nextTurnCounter;      // to hold the incremented value of turnCounter instead of reporting it during endTurn process
	short nextGameState;        // to hold the new game state while the action is processed
	short nextPlayerTurn;       // to hold the new player turn while the action is processed
	short nextTBPlayerTurn;     // hold player turn while in an online turn-based game using this device
	
	short itemSelected;
	
	short winningPlayer;
	
	long moveTimer;
	
	short curHistIdx;
	short reviewMoves;
	
	short unityAnimating;
	short lastPieceMoveEffect;
	
	bool tieCondition;

	bool gameHasEnded;
	bool gameIsOver;

	// This is a singleton implementation
	ChessController() {
	  Debug.Log("Starting Chess Controller");
	  prefShowTitleScreen = true;
	  inReview = false;
	  inDemoMode = false;
	  fmHasBeenUsed = false;
	  unityAnimating = 0;

	  lastPieceMoveEffect = -1;

	  ChessEngine.Instance.CETargetComplete += new ChessEngine.ChessEngineTargetEventHandler(engineTargetingComplete);
      ChessEngine.Instance.CEInCheckChange += new ChessEngine.ChessEngineInCheckEventHandler(engineCheckChangeState);
      ChessEngine.Instance.CECheckmateComplete += new ChessEngine.ChessEngineCheckmateEventHandler(engineCheckmateUpdateComplete);
      ChessEngine.Instance.CEAIHasMove += new ChessEngine.ChessEngineAIEventHandler(engineAIHasMove);

	}
	
    public static ChessController Instance
    {
      get { 
			return instance; 
		}
    }
	
	private void AssertCCEvent(string theObject, string theMethod, string theMessage)
	{
		if (CCEvent != null) {
			CCEvent(theObject, theMethod, theMessage);
		}
	}

	// ==============================================
	// Misc Translators
	// ==============================================
	private List<string> translatePlayHistoryToStringArray()
	{
		List<string> theArray = new List<string>();
		foreach (History theHist in playHistory)
		{
			theArray.Add(theHist.histToStr());
		}
		
		return theArray;
	}
	
	public void translateStringArrayToPlayHistory(List<string> strArray)
	{
		playHistory.Clear();
		foreach (string theStr in strArray)
		{
			History theHist = new History();
			theHist.stringToHist(theStr);
			playHistory.Add(theHist);
		}
		
	}

	// ==============================================
	// Initialization Functions
	// ==============================================
	public void pokeChessController()
	{
	}
	
	public void getTitleScreenPref()
	{
		Debug.Log("GetTitleScreenPref = " + prefShowTitleScreen.ToString());
		viewSetTitlePref(prefShowTitleScreen);
		AssertCCEvent("Controller","SetTitlePref", (Convert.ToInt16(prefShowTitleScreen).ToString() ) );
		prefShowTitleScreen = false;
	}
	
	public void gotoGameplayImmediately(bool immediateFlag)
	{
		AssertCCEvent("Controller","SetGotoGameplayImmediate", (Convert.ToInt16(immediateFlag).ToString() ) );
	}
	
	public void setSetupGameCenterEnabled(bool enabled)
	{
		AssertCCEvent("GUI","SetGameCenterEnabled", (Convert.ToInt16(enabled).ToString() ) );
	}
	
	public void preInitGame()
	{
		theEngine.initEngine();
		
		resetGame = false;
		gameIsOver = false;
		gameLoadedFromDisk = false;
		
		endGame = false;
		
		gameState = 0;
		
		// Set the variables from the saved prefs file where there is one, else from default values.
		prefPieceQuality = 2;
		prefShowEnvEffects = true;
		hardwareType = 3;
		prefMusicVol  = 0.5f;
		prefSFXVol    = 1.0f;
		prefShowGettingStarted = 0;
		
		if (File.Exists(prefsPath()))
		{
			string[] prefs = File.ReadAllLines(prefsPath());
			prefPieceQuality = short.Parse(prefs[0]);
			prefShowEnvEffects = (prefs[1] == "1");
			prefMusicVol = float.Parse(prefs[2]);
			prefSFXVol = float.Parse(prefs[3]);
			prefShowGettingStarted = short.Parse(prefs[4]);
		}
		
		// 4-player game options
		numPlayers     = holdPlayers;
		gameVariation  = holdVariation;
		
		// Player Types
		playerController[0]     = holdP1Type;
		playerController[1]     = holdP2Type;
		playerController[2]     = holdP3Type;
		playerController[3]     = holdP4Type;
		playerControllerTemp[0] = holdP1Type;
		playerControllerTemp[1] = holdP2Type;
		playerControllerTemp[2] = holdP3Type;
		playerControllerTemp[3] = holdP4Type;
		
		// Player start position (0-3)
		startingPos = holdStartingPos;

		// start with neither player having a seat at the table
		scoringMap[0] = -1;
		scoringMap[1] = -1;
		scoringMap[2] = -1;
		scoringMap[3] = -1;
		
		playerMap[0] = -1;
		playerMap[1] = -1;
		playerMap[2] = -1;
		playerMap[3] = -1;

		playerSeated[0] = false;
		playerSeated[1] = false;
		playerSeated[2] = false;
		playerSeated[3] = false;
		
		stillAlive[0] = false;
		stillAlive[1] = false;
		stillAlive[2] = false;
		stillAlive[3] = false;
		
		numKings[0] = 0;
		numKings[1] = 0;
		numKings[2] = 0;
		numKings[3] = 0;
		
		// Set the seats at the table.
		short scoringPos = -1;
		
		short seatingOrderPos = startingPos;
		
		for (short index = 0; index < 4; index++)
		{
		  // Seats are numbered starting from startingPos and wrapping past 3. Each seated player
		  // gets the next scoring slot, so slots are packed in turn order. For example, start 2
		  // with seats 2, 3 and 0 seated gives slots 0, 1 and 2.
		  if (playerController[seatingOrderPos] >= 0)
		  {
			scoringPos++;
			scoringMap[seatingOrderPos] = scoringPos;
			playerMap[scoringPos] = seatingOrderPos;
			
			playerSeated[seatingOrderPos] = true;
			stillAlive[seatingOrderPos] = true;
		  }
		  
		  seatingOrderPos++;
		  if (seatingOrderPos > 3)
			  seatingOrderPos = 0;
		}
		
		if (numPlayers == 4) // If we're playing non-FFA or 2v2
		{
		  switch(gameVariation)
		  {
			case 1:
			  break;
			case 2:
			  // reset the scoring position map to group the allies together
			  seatingOrderPos = startingPos;        
			  scoringMap[seatingOrderPos] = 0;
			  seatingOrderPos++;
			  if (seatingOrderPos > 3)
			  	seatingOrderPos = 0;
			  scoringMap[seatingOrderPos] = 1;
			  seatingOrderPos++;
			  if (seatingOrderPos > 3)
			  	seatingOrderPos = 0;
			  scoringMap[seatingOrderPos] = 0;		
			  seatingOrderPos++;
			  if (seatingOrderPos > 3)
			  	seatingOrderPos = 0;
			  scoringMap[seatingOrderPos] = 1;

			  break;
			case 3:
			case 4: 	// 2 vs 2
			  // reset the scoring position map to group the allies together
			  seatingOrderPos = startingPos;        
			  scoringMap[seatingOrderPos] = 0;
			  seatingOrderPos++;
			  if (seatingOrderPos > 3)
			  	seatingOrderPos = 0;
			  scoringMap[seatingOrderPos] = 1;
			  seatingOrderPos++;
			  if (seatingOrderPos > 3)
			  	seatingOrderPos = 0;
			  scoringMap[seatingOrderPos] = 1;
			  seatingOrderPos++;
			  if (seatingOrderPos > 3)
			  	seatingOrderPos = 0;
			  scoringMap[seatingOrderPos] = 0;
			  
			  break;
			default: break;
		  }
		}
		
		// The hold*Var values index these tables: a game length of 0 means unlimited turns, turn
		// length is in seconds, and only index 3 shrinks turn length as players are knocked out.
		gameLength = gGameLengthArray[holdGameLengthVar];
		turnLength = gTurnLengthArray[holdTurnLengthVar];
		tlProgressive = gTurnProgArray[holdTurnLengthVar];
		
		playerTurn = startingPos;
		turnCounter = 1;
		
		

		playerScore = new List<short>(new short[] {0, 0, 0, 0} ); 
		playHistory = new List<History>();
		
		// Online mode 9 is a demo: it plays as a local game and hides the scoring and timer
		// messages.
		if (holdOnline == 9)
		{
			isOnlinePlayer = 0;
			inDemoMode = true;
		}
		else
		{
			isOnlinePlayer = holdOnline;
			inDemoMode = false;
		}
		
		theEngine.setKingInCheck(false, false, false, false);
		theEngine.setKingInCheckBy(-1, -1, -1, -1);
		
		// A loaded game: its state, and its history for the staged restore that gameLoop runs.
		if (savedGame != null)
		{
			turnCounter = short.Parse(savedGame[0].Substring(2, 3));
			gameIsOver = (savedGame[0].Substring(5, 1) == "1");
			playerTurn = short.Parse(savedGame[2]);
			string[] scores = savedGame[3].Split(' ');
			string[] kings = savedGame[4].Split(' ');
			string[] alive = savedGame[5].Split(' ');
			for (short index = 0; index < 4; index++)
			{
				playerScore[index] = short.Parse(scores[index]);
				numKings[index] = short.Parse(kings[index]);
				stillAlive[index] = bool.Parse(alive[index]);
			}
			translateStringArrayToPlayHistory(savedGame.GetRange(6, savedGame.Count - 6));
			loadGameFromDisk = true;
			gameLoadedFromDisk = true;
			gameRestoreStage = 0;
			curHistIdx = -1;
			savedGame = null;
		}
		
		AssertCCEvent("GUI","EngineReady", prefShowGettingStarted.ToString() );
	}
	
	public void viewStartGame() {
		aiEnabled = true;
	  
		// the following is set differently depending on the game-type choice
		if (playerSeated[0])
		{
			// Arguments are type, seat, square and fixed ID. IDs are 101-116, 121-136, 141-156 and
			// 161-176 for seats 0-3, and the team loops below depend on those ranges.
			theEngine.addPiece(3,0,new Coord (0,3), 101);
			theEngine.addPiece(3,0,new Coord (3,0), 102);
			theEngine.addPiece(5,0,new Coord (0,4), 103);
			theEngine.addPiece(5,0,new Coord (4,0), 104);
			theEngine.addPiece(4,0,new Coord (1,3), 105);
			theEngine.addPiece(4,0,new Coord (3,1), 106);
			theEngine.addPiece(2,0,new Coord (3,2), 107);
			theEngine.addPiece(1,0,new Coord (2,3), 108);
			theEngine.addPiece(6,0,new Coord (3,3), 109);
			theEngine.addPiece(6,0,new Coord (1,4), 110);
			theEngine.addPiece(6,0,new Coord (2,4), 111);
			theEngine.addPiece(6,0,new Coord (3,4), 112);
			theEngine.addPiece(6,0,new Coord (4,4), 113);
			theEngine.addPiece(6,0,new Coord (4,3), 114);
			theEngine.addPiece(6,0,new Coord (4,2), 115);
			theEngine.addPiece(6,0,new Coord (4,1), 116);
		}
		
		if (playerSeated[1])
		{
			theEngine.addPiece(3,1,new Coord (0,10), 121);
			theEngine.addPiece(3,1,new Coord (3,13), 122);
			theEngine.addPiece(5,1,new Coord (0,9), 123);
			theEngine.addPiece(5,1,new Coord (4,13), 124);
			theEngine.addPiece(4,1,new Coord (1,10), 125);
			theEngine.addPiece(4,1,new Coord (3,12), 126);
			theEngine.addPiece(2,1,new Coord (2,10), 127);
			theEngine.addPiece(1,1,new Coord (3,11), 128);
			theEngine.addPiece(6,1,new Coord (3,10), 129);
			theEngine.addPiece(6,1,new Coord (1,9), 130);
			theEngine.addPiece(6,1,new Coord (2,9), 131);
			theEngine.addPiece(6,1,new Coord (3,9), 132);
			theEngine.addPiece(6,1,new Coord (4,9), 133);
			theEngine.addPiece(6,1,new Coord (4,10), 134);
			theEngine.addPiece(6,1,new Coord (4,11), 135);
			theEngine.addPiece(6,1,new Coord (4,12), 136);
		}
		
		if (playerSeated[2])
		{
			theEngine.addPiece(3,2,new Coord (13,10), 141);
			theEngine.addPiece(3,2,new Coord (10,13), 142);
			theEngine.addPiece(5,2,new Coord (13,9), 143);
			theEngine.addPiece(5,2,new Coord (9,13), 144);
			theEngine.addPiece(4,2,new Coord (12,10), 145);
			theEngine.addPiece(4,2,new Coord (10,12), 146);
			theEngine.addPiece(2,2,new Coord (10,11), 147);
			theEngine.addPiece(1,2,new Coord (11,10), 148);
			theEngine.addPiece(6,2,new Coord (10,10), 149);
			theEngine.addPiece(6,2,new Coord (12,9), 150);
			theEngine.addPiece(6,2,new Coord (11,9), 151);
			theEngine.addPiece(6,2,new Coord (10,9), 152);
			theEngine.addPiece(6,2,new Coord (9,9), 153);
			theEngine.addPiece(6,2,new Coord (9,10), 154);
			theEngine.addPiece(6,2,new Coord (9,11), 155);
			theEngine.addPiece(6,2,new Coord (9,12), 156);
		}
	
		if (playerSeated[3])
		{
			theEngine.addPiece(3,3,new Coord (13,3), 161);
			theEngine.addPiece(3,3,new Coord (10,0), 162);
			theEngine.addPiece(5,3,new Coord (13,4), 163);
			theEngine.addPiece(5,3,new Coord (9,0), 164);
			theEngine.addPiece(4,3,new Coord (12,3), 165);
			theEngine.addPiece(4,3,new Coord (10,1), 166);
			theEngine.addPiece(2,3,new Coord (11,3), 167);
			theEngine.addPiece(1,3,new Coord (10,2), 168);
			theEngine.addPiece(6,3,new Coord (10,3), 169);
			theEngine.addPiece(6,3,new Coord (12,4), 170);
			theEngine.addPiece(6,3,new Coord (11,4), 171);
			theEngine.addPiece(6,3,new Coord (10,4), 172);
			theEngine.addPiece(6,3,new Coord (9,4),  173);
			theEngine.addPiece(6,3,new Coord (9,3),  174);
			theEngine.addPiece(6,3,new Coord (9,2),  175);
			theEngine.addPiece(6,3,new Coord (9,1),  176);
		}
		
		// In team variations, pieces that share a canAttack/canBeAttackedBy value are allied. The
		// pairs match scoringMap only when startingPos is 0: 10/5 for variation 2, 12/3 for
		// variation 3, and 6/9 for variation 4.
		if ((numPlayers == 4) && (gameVariation > 1))
		{
			// change the can attack and can be attacked values for the pieces played
			// "partner" pieces
			for (short index = 101; index < 117; index++)
			{
				switch(gameVariation)
				{
					case 2:
					  theEngine.thePieces[index].canAttack = 10;
					  theEngine.thePieces[index].canBeAttackedBy = 10;
					  break;
					case 3:
					  theEngine.thePieces[index].canAttack = 12;
					  theEngine.thePieces[index].canBeAttackedBy = 12;
					  break;
					case 4:
					  theEngine.thePieces[index].canAttack = 6;
					  theEngine.thePieces[index].canBeAttackedBy = 6;
					  break;
					default:
					  break;
				}
			}
			
			for (short index = 121; index < 137; index++)
			{
				switch(gameVariation)
				{
					case 2:
					  theEngine.thePieces[index].canAttack = 5;
					  theEngine.thePieces[index].canBeAttackedBy = 5;
					  break;
					case 3:
					  theEngine.thePieces[index].canAttack = 12;
					  theEngine.thePieces[index].canBeAttackedBy = 12;
					  break;
					case 4:
					  theEngine.thePieces[index].canAttack = 9;
					  theEngine.thePieces[index].canBeAttackedBy = 9;
					  break;
					default:
					  break;
				}
			}
			
			for (short index = 141; index < 157; index++)
			{
				switch(gameVariation)
				{
					case 2:
					  theEngine.thePieces[index].canAttack = 10;
					  theEngine.thePieces[index].canBeAttackedBy = 10;
					  break;
					case 3:
					  theEngine.thePieces[index].canAttack = 3;
					  theEngine.thePieces[index].canBeAttackedBy = 3;
					  break;
					case 4:
					  theEngine.thePieces[index].canAttack = 9;
					  theEngine.thePieces[index].canBeAttackedBy = 9;
					  break;
					default:
					  break;
				}
			}
			
			for (short index = 161; index < 177; index++)
			{
				switch(gameVariation)
				{
					case 2:
					  theEngine.thePieces[index].canAttack = 5;
					  theEngine.thePieces[index].canBeAttackedBy = 5;
					  break;
					case 3:
					  theEngine.thePieces[index].canAttack = 3;
					  theEngine.thePieces[index].canBeAttackedBy = 3;
					  break;
					case 4:
					  theEngine.thePieces[index].canAttack = 6;
					  theEngine.thePieces[index].canBeAttackedBy = 6;
					  break;
					default:
					  break;
				}
			}
		}
		
		
		turnTimeout = false;
		inReview = false;
		
		itemSelected = 0;
			
		// Set up the game loop on a timer
		gameState = 0;
		aiIsWorking = false;
		aiInterrupt = false;
		inPromotion = false;
		doingHousekeeping = false;
		presentMoveConfirm = false;
			
		// Show the enabled pieces and graveyard pieces here
		foreach(KeyValuePair<short, ChessPiece> kvp in theEngine.thePieces)
		{
			enablePieceOfID(kvp.Key);
		}
		
		gameTimer = new System.Timers.Timer();
		gameTimer.Elapsed += new ElapsedEventHandler(gameLoop);
		// The loop runs on a background thread every 200 ms, so touches and engine callbacks take
		// effect on the next tick.
		gameTimer.Interval = 200; // 200 msec or 5 times a second
		gameTimer.Enabled = true;
		  
		sendGameVars();
		
		// If Online, broadcast the positions of your pieces if playing online.
		if (isOnlinePlayer > 0)
			viewEnableBroadcast(isOnlinePlayer);
		
		AssertCCEvent("Delegate","SetGameQuality", "1");
		AssertCCEvent("Delegate","SetPieceQuality", prefPieceQuality.ToString() );
		AssertCCEvent("Delegate","SetShowEnvEffects", Convert.ToInt16(prefShowEnvEffects).ToString() );
		AssertCCEvent("Delegate","SetMusicVol", prefMusicVol.ToString() );
		AssertCCEvent("Delegate","SetSFXVol", prefSFXVol.ToString() );
		
		viewSetScoreForPlayer(0, 0, 0, 1, false);
		viewSetScoreForPlayer(1, 0, 0, 1, false);
		viewSetScoreForPlayer(2, 0, 0, 1, false);
		viewSetScoreForPlayer(3, 0, 0, 1, false);
		
		updatePlayerRatings();
		updateBigScoreboard();
		
		viewIsReady();
		
		viewSetTurnCounter(turnCounter, gameLength);

	}

	public void initOnlineGameMaps()
	{
		// start with neither player having a seat at the table
		scoringMap[0] = -1;
		scoringMap[1] = -1;
		scoringMap[2] = -1;
		scoringMap[3] = -1;
		
		playerMap[0] = -1;
		playerMap[1] = -1;
		playerMap[2] = -1;
		playerMap[3] = -1;

		playerSeated[0] = false;
		playerSeated[1] = false;
		playerSeated[2] = false;
		playerSeated[3] = false;
		
		stillAlive[0] = false;
		stillAlive[1] = false;
		stillAlive[2] = false;
		stillAlive[3] = false;
		
		short scoringPos = -1;
		
		short seatingOrderPos = startingPos;
		
		for (short index = 0; index < 4; index++)
		{
		  seatingOrderPos++;
		  if (seatingOrderPos > 3)
			  seatingOrderPos = 0;
		}
	}

	/// <summary>
	/// Keeps the current settings from Globals, one a line: piece quality, environment effects,
	/// music and sound volume, getting started.
	/// </summary>
	public void savePrefs()
	{
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllLines(prefsPath(), new string[] {
			Globals.pieceQuality.ToString(),
			Globals.envEffects.ToString(),
			Globals.musicVol.ToString(),
			Globals.sfxVol.ToString(),
			Globals.gettingStarted.ToString() });
	}
	
	private string prefsPath()
	{
		return Path.Combine(Application.persistentDataPath, "prefs.txt");
	}
	
	/// <summary>
	/// A game as lines, everything a restore needs: the seat/variation key, turn (3 digits) and game
	/// over; the game vars as changeGameVars takes them; the seat to move; scores and kings by
	/// scoring slot; alive by seat; then the history records.
	/// </summary>
	public List<string> getSavedGame()
	{
		int gameKey = (gameVariation - 1) << 4;
		string theGameVars = numPlayers.ToString() + gameVariation.ToString();
		for (short index = 0; index < 4; index++)
		{
			if (playerSeated[index])
				gameKey += 1 << index;
			theGameVars += (playerController[index] + 1).ToString();
		}
		theGameVars += isOnlinePlayer.ToString() + holdGameLengthVar.ToString() + holdTurnLengthVar.ToString() + startingPos.ToString();
		
		List<string> lines = new List<string>();
		lines.Add(gameKey.ToString("00") + turnCounter.ToString("000") + Convert.ToInt16(gameIsOver).ToString());
		lines.Add(theGameVars);
		lines.Add(playerTurn.ToString());
		lines.Add(string.Join(" ", playerScore));
		lines.Add(string.Join(" ", numKings));
		lines.Add(string.Join(" ", stillAlive));
		lines.AddRange(translatePlayHistoryToStringArray());
		return lines;
	}
	
	/// <summary>
	/// Starts a game from getSavedGame's lines: the game vars go through changeGameVars, and the
	/// next preInitGame takes up the rest.
	/// </summary>
	public void loadSavedGame(List<string> lines)
	{
		savedGame = lines;
		changeGameVars(lines[1]);
	}
	
	public void setDeviceToken(string dToken)
    {
	}

	public void selectPieceOfID(short pID) {
	  
	  itemSelected = pID;
	}
	
	// ==============================================
	// Data Manipulation Functions
	// ==============================================
	public void changePieceToPieceOfType(short pID, short pieceCode) {
		// Set the piece type
		theEngine.changePieceToPieceOfType(pID, pieceCode);
	}
	
	// This builds the array of plays for this current game
	public void addPlayHistory(History.historyType hType, short pID, short val1, short val2, Coord fPos, Coord tPos, Coord wp1, Coord wp2, short fVal, short tVal, short fVal2, short tVal2, bool fBool, bool tBool) {
	
		History aHist = new History();
		aHist.turn = turnCounter;
		aHist.player = playerTurn;
		aHist.histType = hType;
		aHist.pieceID = pID;
		aHist.value1 = val1;
		aHist.value2 = val2;
		aHist.fromPos = new Coord (fPos.x, fPos.y);
		aHist.toPos = new Coord (tPos.x, tPos.y);
		aHist.waypoint1 = new Coord (wp1.x, wp1.y);
		aHist.waypoint2 = new Coord (wp2.x, wp2.y);
		aHist.fromVal = fVal;
		aHist.toVal = tVal;
		aHist.fromVal2 = fVal2;
		aHist.toVal2 = tVal2;
		aHist.fromBool = fBool;
		aHist.toBool = tBool;


		playHistory.Add(aHist);
	}
	
	// ==============================================
	// Controller - View Interface Functions
	// ==============================================
	public void timeoutRecForPlayer(short thePlayer) {
	
		// Online, a timeout counts only when it comes from the player whose turn it is. Reported
		// players are 1-based, so scoringMap+1 is compared.
		if ((isOnlinePlayer == 0) || ((thePlayer - 1)  == scoringMap[playerTurn]))
		{
			turnTimeout = true;
		}
	}

	public void setMovementType(short type) {
	  movementType = type;
	  
	  if (movementType == 1)
	    fmHasBeenUsed = true;
	}

	public void recPieceTouchFromUI(string thePieceName) {
		// Touch names begin with a one-digit player, followed by a tag. For pieces the ID starts
		// at tag offset 5, and for targets x and y are two digits each from offset 6.
		short tPlayer = short.Parse(thePieceName.Substring(0,1));
		string theTag = thePieceName.Substring(1);
		short pID     = short.Parse(theTag.Substring(5));
		addToTouchStack(1, pID, 0, tPlayer);
	}
	
	public void recTargetTouchFromUI(string theTargetName) {
		short tPlayer = short.Parse(theTargetName.Substring(0,1));
		string theTag = theTargetName.Substring(1);
		short tPosX   = short.Parse(theTag.Substring(6,2));
		short tPosY   = short.Parse(theTag.Substring(8));
		addToTouchStack(0, tPosX, tPosY, tPlayer);

	}
	
	public void recPromoteTouchFromUI(string thePieceName) {
		short tPlayer   = short.Parse(thePieceName.Substring(0,1));
		string theTag   = thePieceName.Substring(1);
		short pType     = short.Parse(theTag.Substring(7,1));
		addToTouchStack(2, pType, 0, tPlayer);
	}
	
	public void recCancelMoveFromUI(int thePlayer) {
		Debug.Log ("UI received Cancel Move from player " + thePlayer);
		addToTouchStack(11, -1, -1, (short)thePlayer);
	}
	
	public void recConfirmMoveFromUI(int thePlayer) {
		Debug.Log ("UI received Confirm Move from player " + thePlayer);
		addToTouchStack(12, -1, -1, (short)thePlayer);
	}

	public void setEndGame() {
	  endGame = true;
	}
	
	// ==============================================
	// Main Game Loop
	// ==============================================
	public void addToTouchStack(short theTouch, short theX, short theY, short thePlayer) {
		
		Debug.Log("Add to touch stack " + theTouch.ToString() + " " + theX.ToString() + " " + theY.ToString() + " " + thePlayer.ToString() );
		
		TouchEvent aTouch = new TouchEvent(theTouch, theX, theY, thePlayer);
		// The timer thread takes touches off this list: both sides take its lock.
		lock (touchStack)
			touchStack.Add(aTouch);	
	}
	
	public void applyTouch(short touchType, Coord touchPoint, short fromPlayer) {
		
		UnityEngine.Debug.Log("Apply touch " + touchType.ToString() + " " + touchPoint.x.ToString() + " " +touchPoint.y.ToString() + " " + fromPlayer.ToString() );
		
		// Online, touches are accepted only from the seat whose turn it is. Cancel and confirm
		// (types above 10) are accepted from anyone, and applyTouch still checks state 15 for
		// them.
		if ( (isOnlinePlayer == 0) || 
			 ((fromPlayer - 1) == scoringMap[playerTurn]) || 
			 (touchType > 10))
		{
			if (!viewIsAnimating() && !doingHousekeeping && !gameHasEnded && !gameIsOver && !aiIsWorking) {
  
			  switch (touchType) {
				// Type 0 is a Target
				case 0:
				  if (!inPromotion && !presentMoveConfirm) {
					Coord pTo = new Coord(touchPoint.x, touchPoint.y);
					
					if (itemSelected != 0)
					{
					  foreach(Target theTarget in theEngine.targetingListForPiece(itemSelected))
					  {
						  Coord tPos = new Coord(theTarget.tPos.x, theTarget.tPos.y);
						  // Only a move onto an empty square (tType 0) is accepted here. Captures
						  // arrive as piece touches in case 1.
						  if ( tPos.x == pTo.x && tPos.y == pTo.y && theTarget.tType == 0)
						  {
							  lastMoveFrom = new Coord(theEngine.positionForPiece(itemSelected).x, theEngine.positionForPiece(itemSelected).y);
							  lastMoveTo = new Coord(pTo.x, pTo.y);
							  lastWaypoint1 = new Coord(theTarget.oPos.x, theTarget.oPos.y);
							  lastMovePiece = itemSelected;
							  lastMoveEffect = theTarget.tAttr;
							  
							  viewMovePiece(itemSelected, pTo, theTarget.oPos, nPt, theTarget.tAttr, 1, 1, false);	
							  
							  lastSequence.Add(new TouchEvent(touchType, touchPoint.x, touchPoint.y, fromPlayer));
							  gameState = 14;
						  }
					  }
					}
				  }
				  break;
				// Type 1 is a Piece
				case 1:
				  if (!inPromotion && !presentMoveConfirm) {
					short ptIn = touchPoint.x;
					// Touching a piece that has targets selects it. Any other piece is treated as
					// a possible capture target of the selected piece.
					if (theEngine.numTargetsForPiece(ptIn) != 0) {
					  // We've tapped one of our own active pieces
					  if (itemSelected != 0) {
						viewDeselectPieceOfID(itemSelected);
					  }
						
					  selectPieceOfID(ptIn);
					  
					  // Re-target all pieces
					  updateAllTargets();
					  lastSequence.Clear();
					  lastSequence.Add(new TouchEvent(touchType, touchPoint.x, touchPoint.y, fromPlayer));
					}
					else if (itemSelected != 0) {
					  // We've tapped a target of the last piece touched.
					  Coord pTo = new Coord(theEngine.positionForPiece(ptIn).x, theEngine.positionForPiece(ptIn).y);
						
					  foreach(Target theTarget in theEngine.targetingListForPiece(itemSelected))
					  {
						  Coord tPos = new Coord(theTarget.tPos.x, theTarget.tPos.y);
						  if ( tPos.x == pTo.x && tPos.y == pTo.y)
						  {
							  // A king (type 1) can be captured only under free movement. In
							  // normal play kings leave the board through checkmate instead.
							  if ( (theEngine.typeForPiece(ptIn) != 1) || (movementType == 1) ) {
								  if (theTarget.tType == 1) { // it's a capture
									  lastMoveFrom = new Coord(theEngine.positionForPiece(itemSelected).x, theEngine.positionForPiece(itemSelected).y);
									  lastMoveTo = new Coord(pTo.x, pTo.y);
									  lastWaypoint1 = new Coord(theTarget.oPos.x, theTarget.oPos.y);
									  lastMovePiece = itemSelected;
									  lastMoveEffect = theTarget.tAttr;
									  lastCapturePiece = ptIn;
									  
									  viewMovePiece(itemSelected, pTo, theTarget.oPos, nPt, theTarget.tAttr, 1, 1, false);
									  viewMovePiece(ptIn, new Coord(-1, 0), nPt, nPt, 0, 1, 1, false);
									  
									  lastSequence.Add(new TouchEvent(touchType, touchPoint.x, touchPoint.y, fromPlayer));
									  
									  gameState = 14;
								  }
							  }
						  }
					  }
					}
				  }
				  break;
				  // Type 2 is a Promotion
				case 2:
				  // Promote Item Selected to Piece of Type
				  short ptTo = touchPoint.x;
				  promoteSelectedPieceCode((short)(2 + ptTo));
				  lastSequence.Add(new TouchEvent(touchType, touchPoint.x, touchPoint.y, fromPlayer));
				  break;
				case 11: // From MoveCancelButton		
				  if (gameState == 15) {
					 // Cancel drops the last recorded touch, which is the move's destination. That
					 // leaves the piece-selection touch so the same piece stays selected.
					 lastSequence.RemoveAt(lastSequence.Count - 1);
				  
					 gameState = 16; // From 15 (Move Confirm), go back to 13 (Play Game)
				  }
				  break;
				case 12:
				  if (gameState == 15) {
				  	lastSequence.Add(new TouchEvent(touchType, touchPoint.x, touchPoint.y, fromPlayer));
					gameState = 18;
				  }
				  break;
				default: 
				 break;
			  };
			}
		}
	}
	
	public void promoteSelectedPieceCode(short pieceCode)
	{	
	  changePieceToPieceOfType(itemSelected, pieceCode);
	  viewChangePieceOfID(itemSelected, pieceCode, false);
	  inPromotion = false;
	  endTurn();
	}
	
	public void changePlayerController(string thePlayerType) {
		short player = short.Parse(thePlayerType.Substring(0,1));
		short type   = short.Parse(thePlayerType.Substring(1,1));
		changeControllerForPlayer(player, type);
	}
	
	public void changeControllerForPlayer(short thePlayer, short theType)
	{
	  playerControllerTemp[thePlayer] = theType;
	}
	

	public void positionPicked(short thePos)
	{
	}

	// ==============================================
	// Draft Play Functions
	// ==============================================
	public void rewindOneMove() {

	  // A rewind needs curHistIdx >= 0. curHistIdx is set from the history length only when review
	  // starts or a restore finishes, so an empty history later leaves it at -1.
	  if (!loadGameFromDisk && (curHistIdx >= 0))
	  {
		if (!inReview) {
		  // Then begin rewind process
		  viewRemoveAllTargets();
		  viewUntargetAllPieces();
		  inReview = true;
		  if ((gameState == 14) || (gameState == 15))		
			gameState = 16;
		  
		  curHistIdx = (short)(playHistory.Count - 1);
		  viewShowForwardButton(true);
		}
			
		// reviewMoves counts pending steps, with the sign giving the direction. Rewinding during a
		// forward replay cancels it and replaces it with one step back.
		if (reviewMoves > 0)
		{
		  reviewMoves = -1;
		  viewShowForwardButton(true);
		}
		else
		{
		  reviewMoves--;
		}
	  }
	}
	
	public void forwardOneMove() {
		
	  if (!loadGameFromDisk && inReview)
	  {
		if (reviewMoves < 0)
		{
		  reviewMoves = 1;
		  viewShowRewindButton(true);
		}
		else
		{
		  // Move forward one move in the test
		  reviewMoves++;
		  viewShowRewindButton(true);
		}
	  }
	}
	
	public void forwardAllMoves() {

	  if (!loadGameFromDisk && inReview) {
		viewShowRewindButton(true);
		viewShowForwardButton(false);

		// 999 and -999 stand for "all the way". Playback stops on its own at either end of the
		// history.
		reviewMoves = 999;
	  }
	}

	public void rewindAllMoves() {

	  if (!loadGameFromDisk && (curHistIdx >= 0))
	  {
		if (!inReview) {
		  // Then begin rewind process
		  viewRemoveAllTargets();
		  viewUntargetAllPieces();
		  inReview = true;
		  if ((gameState == 14) || (gameState == 15))		
			gameState = 16;
		  
		  curHistIdx = (short)(playHistory.Count - 1);
		  viewShowForwardButton(true);
		}
		
		viewShowRewindButton(false);
		if (reviewMoves > 0)
		{
		  reviewMoves = -999;
		  viewShowForwardButton(true);
		}
		else
		{
		  reviewMoves = -999;
		}
	  }

	}

	public void viewIsReady() {
		// increment one player and check if it's defeated.  Go until we find one that isn't defeated
		if (!stillAlive[playerTurn])
			playerTurn++;
		if (playerTurn > 3)
			playerTurn = 0;
		if (!stillAlive[playerTurn])
			playerTurn++;
		if (playerTurn > 3)
			playerTurn = 0;
		
		if (!gameIsOver) {
		  catchingUpMissedTurns = false;
		  // Controller 0 is a local human. Any other value starts the AI path.
		  if (playerController[playerTurn] == 0) {
			 // if this is a local user, begin the player loop
			 gameState = 10;
		  }
		  else {
			 // this is a machine player and needs to have the AI handle the move
			gameState = 20;   
		  }
		}
		else {
		  gameState = 101;
		}
	}
	
	
	/// <summary>
	/// dir 0 undoes an entry and dir 1 replays it. The view is always updated. The engine and
	/// scores are changed only when the game is over or a save is loading, because in live review
	/// the real position stays in the engine. Returns false for piece changes so playback stops
	/// after them.
	/// </summary>
	public bool applyViewAction(History aHist, short dir) {
		
		bool contFlag = true;
		
		if (dir == 0) {
		  switch (aHist.histType) {
			case History.historyType.kPieceMove:
			  // apply previous positions
			  
			  // Restricts the animation to only "reverse" on piece
			  if (aHist.value1 == 2)
				viewMovePiece(aHist.pieceID, aHist.fromPos, aHist.waypoint1, aHist.waypoint2, 3, 0, 2, true);
			  else
				viewMovePiece(aHist.pieceID, aHist.fromPos, aHist.waypoint1, aHist.waypoint2, aHist.value1, 0, 2, true);
			  
			  if (gameIsOver)
				theEngine.movePieceOfIDToPosition(aHist.pieceID, aHist.fromPos);
			  break;
			case History.historyType.kAddToGraveyard:
			  // back up to undo "kill" -- move to gray part pool
			  viewRemoveGraveyardPiece(theEngine.typeForPiece(aHist.pieceID), theEngine.playerForPiece(aHist.pieceID), aHist.value1);
			  // Don't need to edit engine because that's handled through move reversal
			  break;
			case History.historyType.kChangePiece:
			  contFlag = false;
			  viewChangePieceOfID(aHist.pieceID, aHist.fromVal, true);
			  if (gameIsOver)
				changePieceToPieceOfType(aHist.pieceID, aHist.fromVal);
			  break;
			case History.historyType.kChangeScore:
			  if (gameIsOver)
				viewSetScoreForPlayer(aHist.value1, aHist.fromVal, aHist.fromVal2, Convert.ToInt16(aHist.fromBool), true);
			  break;
			case History.historyType.kKingInCheck:
			  if (gameIsOver)
				viewSetPieceInCheck(theEngine.idForPieceAtPosition(theEngine.kingPosForPlayer(aHist.value1)), aHist.fromBool, aHist.fromVal, true);
			  break;
			default:
			  break;
			};
		}
		else {
		  switch (aHist.histType) {
			case History.historyType.kPieceMove:
			  // direction is 1, apply action's end positions
			  viewMovePiece(aHist.pieceID, aHist.toPos, aHist.waypoint1, aHist.waypoint2, aHist.value1, 0, 2, true);
			  
			  if (gameIsOver || loadGameFromDisk)
				theEngine.movePieceOfIDToPosition(aHist.pieceID, aHist.toPos);
			  break;
			case History.historyType.kAddToGraveyard:
			  // back up to finish "kill" -- move to graveyard
			  viewAddGraveyardPiece(theEngine.typeForPiece(aHist.pieceID), theEngine.playerForPiece(aHist.pieceID), aHist.value1, true);
			  
			  // Don't need to edit engine because that's handled through move playback
			  break;
			case History.historyType.kChangePiece:
			  contFlag = false;
			  viewChangePieceOfID(aHist.pieceID, aHist.toVal, true);
			  if (gameIsOver || loadGameFromDisk)
				changePieceToPieceOfType(aHist.pieceID, aHist.toVal);
			  break;
			case History.historyType.kChangeScore:
			  if (gameIsOver || loadGameFromDisk)
				viewSetScoreForPlayer(aHist.value1, aHist.toVal, aHist.toVal2, Convert.ToInt16(aHist.toBool), true);
			  break;
			case History.historyType.kKingInCheck:
			  if (gameIsOver || loadGameFromDisk || gameRestoring)
				viewSetPieceInCheck(theEngine.idForPieceAtPosition(theEngine.kingPosForPlayer(aHist.value1)), aHist.toBool, aHist.toVal, true);
			  break;
			default:
			  break;
			};
		}
		
		return contFlag;
	}
	
	// If there's a play history to apply after init for a saved game, do it here.
	// Shortcut this by applying all but kChangePiece and kKingInCheck first,
	// then go back and apply those after so any "hang" of animations won't
	// screw up the game by being in the wrong state.
	public void restoreSavedGame() {
	  
	  gameRestoring = true;
	  bool contFlag;
	  
	  // Restore runs as three staged passes spread over several ticks. First the moves and
	  // captures, then piece changes and checks, so a slow promotion animation cannot run ahead of
	  // the moves it follows.
	  if (gameRestoreStage == 1)
	  {
		foreach (History aHist in playHistory) {
			if ( (aHist.histType != History.historyType.kChangePiece) &&
				 (aHist.histType != History.historyType.kKingInCheck) ) {
			  contFlag = applyViewAction(aHist, 1);
			}
		}
	  }
	  
	  if (gameRestoreStage == 8)
	  {
		foreach (History aHist in playHistory) {
		  if ( (aHist.histType == History.historyType.kChangePiece) ||
			   (aHist.histType == History.historyType.kKingInCheck) ) {
			contFlag = applyViewAction(aHist, 1);
		  }
		}
	  }
	  
	  if (gameRestoreStage == 13)
	  {
		curHistIdx = (short)(playHistory.Count - 1);

		loadGameFromDisk = false;
		gameRestoring = false;
		viewShowRewindButton(true);
		unityAnimating = 0;

		viewIsReady();
		viewSetTurnCounter(turnCounter, gameLength);
		gameLoadedFromDisk = false;
		
		if (isTurnBasedGame)
		{
		  // Turn-based games turn the board to the local seat once the restore is done. playerMap
		  // is 0-based, so 1 is added for the view.
		  viewRotateToPlayer((playerMap[(isOnlinePlayer - 1)] + 1).ToString() );
		  updatePlayerRatings();
		  updateBigScoreboard();
		}
	  }
	}
	
	
	/// <summary>
	/// Timer tick, run on a System.Timers thread pool thread rather than Unity's main thread. Each
	/// tick applies at most one queued touch, then advances gameState by one step. Most states move
	/// on to the next one and return, so a full turn spans several ticks.
	/// </summary>
	public void gameLoop(object source, ElapsedEventArgs e) {
		 
	  // This uses a non-short-circuit OR. During a restore the loop keeps running while view
	  // animations are still pending.
	  if (!viewIsAnimating() | gameRestoring) {
		// process the next item off the stack if there is one
		bool touchApplied = false;
		// Every entry examined is removed, but only the first one that passes the checks is
		// applied. Touches rejected because animations or housekeeping are running are dropped,
		// not kept for later.
		while (touchStack.Count > 0 && !touchApplied) {
			TouchEvent aTouch;
			lock (touchStack) {
				aTouch = touchStack[0];
				touchStack.RemoveAt(0);
			}
			
			if ((isOnlinePlayer == 0) || 
				((aTouch.player - 1)  == scoringMap[playerTurn]) || 
				(aTouch.touch > 10))
			{
				if (!viewIsAnimating() && !doingHousekeeping && !gameHasEnded && !gameIsOver) {
					applyTouch(aTouch.touch, new Coord(aTouch.x, aTouch.y), aTouch.player);
					touchApplied = true;
				}
			}
		}
		
		// From a saved file request
		if (gameLoadedFromDisk) {
		  // For a finished game that is not turn-based, the loop skips the staged restore and
		  // opens review mode at once. Otherwise gameRestoreStage goes up once per tick, and
		  // restoreSavedGame acts only at stages 1, 8 and 13.
		  if (!gameIsOver | isTurnBasedGame) {
			gameRestoreStage ++;
			restoreSavedGame();
		  }
		  else {
			gameRestoring = false;
			viewShowForwardButton(true);
			loadGameFromDisk = false;
			inReview = true;
			gameLoadedFromDisk = false;
		  }
		}

		// Check for manual end game or quit. End it nicely (2 secs.)
		if (endGame || resetGame) {
		  if (aiIsWorking)
			aiInterrupt = true;
		}
		
		if (resetGame && !aiIsWorking && !doingHousekeeping) {
		  gameState = 999;
		}

		if (endGame && !aiIsWorking && !doingHousekeeping) {
		  gameState = 800;
		}
		
		if (awaitingReset)
		{
		  gameState = 1000;
		}
		
		// Check for turn timeout if user is taking TOO long.  If really long, 
		// start the "reassign" process
		if (turnTimeout)
		{
		  // On timeout, a move already waiting for confirmation is committed (state 18). Any state
		  // before 14 goes to the forced timeout move (state 40). States 14 and 16-17 are left
		  // alone until they fall into one of those two cases.
		  if (gameState == 15)
		  {
			gameState = 18;
		  }
		  else if (gameState < 14 ) {
			  gameState = 40;
		  }
		}
		
		// Check to see if we're doing live playback of the last match
		if (reviewMoves != 0) {
		  // Review playback runs only outside the move-in-progress states 14-17. That keeps the
		  // pending move's lastMove* fields from mixing with replayed history.
		  if ((gameState < 14) || (gameState > 17)) {
			if (reviewMoves < 0) {
			  // We're reviewing negatively, so fill in the data into the history array ahead of current and back up.
			  // Continue until we've completed the player's turn and re-synced with the view, or if we're falling behind.
			  bool continuePlayback = true;

			  // Backward review undoes every history entry that shares the current entry's turn
			  // and player, so one rewind step removes a whole turn. This covers a move, its
			  // capture, the score change and any check change.
			  short checkTurn = playHistory[curHistIdx].turn;
			  short checkPlayer = playHistory[curHistIdx].player;
			  
			  while (continuePlayback) {
				History playbackHist = playHistory[curHistIdx];
				
				if (gameIsOver)
				{
				  turnCounter = playbackHist.turn;
				  viewSetTurnCounter(turnCounter, gameLength);
				}
				
				// applyViewAction returns false for kChangePiece. That ends this batch early so
				// the promotion animation can finish before more entries are replayed.
				continuePlayback = applyViewAction(playbackHist, 0);
								
				// Setup the next playback step
				curHistIdx--;
				if (curHistIdx >= 0) {
				  if ((playHistory[curHistIdx].turn != checkTurn) || (playHistory[curHistIdx].player != checkPlayer)) {
					// Break out when we've reached another player's turn in the review process
					continuePlayback = false;
					reviewMoves++;
				  }
				}
				else {
				  viewShowRewindButton(false);
				  continuePlayback = false;
				  reviewMoves = 0;
				}
			  }
			}
			else { // reviewMoves > 0)
			   // We're reviewing positively, so fill in the data into current indx +1 and move forward
			  // Continue until we've completed the player's turn and re-synced with the view, or 
			  // if we've caught up to the history of moves recorded.
			  
			  bool continuePlayback = true;
			  // Forward review starts one entry past curHistIdx. The caller must make sure an
			  // entry exists there: forwardOneMove can only be used while inReview, and review
			  // ends when the index reaches the last entry.
			  curHistIdx++;

			  short checkTurn = playHistory[curHistIdx].turn;
			  short checkPlayer = playHistory[curHistIdx].player;
			  
			  while (continuePlayback) {

			    History playbackHist = playHistory[curHistIdx];

				if (gameIsOver)
				{
				  turnCounter = playbackHist.turn;
				  viewSetTurnCounter(turnCounter, gameLength);
				}

				UnityEngine.Debug.Log("Playing back history of type " + playbackHist.histType.ToString() + " turn " + playbackHist.turn.ToString() + " player " + playbackHist.player.ToString() );				
				
				continuePlayback = applyViewAction(playbackHist, 1);
				
				// Check to see if the next history item is a change piece.  The animation won't happen as quickly.
				if (curHistIdx < (playHistory.Count - 1)) {
				  curHistIdx++;
				  History nextHist = playHistory[curHistIdx];
				  if (nextHist.histType == History.historyType.kChangePiece) {
					continuePlayback = false;
				  }
				  curHistIdx--;
				}
				
				// Setup the next playback step
				
				if (curHistIdx == (playHistory.Count - 1)) {
				  inReview = false;
				  continuePlayback = false;
				  
				  viewShowForwardButton(false);
				  
				  if ((gameState == 13) || (gameState == 15))
				  {
					if (itemSelected != 0)
					  viewTargetPieces(lastTargetingString);
					updateAllTargets();
				  }
				  
				  reviewMoves = 0;
				  
				  if (loadGameFromDisk) {
					loadGameFromDisk = false;
					gameRestoring = false;
					viewShowRewindButton(true);
					unityAnimating = 0;

					viewIsReady();
					viewSetTurnCounter(turnCounter, gameLength);

				  }
				}
				else {
				  curHistIdx++;

				  // A change of turn or player ends the batch and steps the index back, so the
				  // next forward step starts exactly at the new turn's first entry.
				  if ((playHistory[curHistIdx].turn != checkTurn) || (playHistory[curHistIdx].player != checkPlayer)) {
					// Break out when we've reached another player's turn in the review process
					continuePlayback = false;
					reviewMoves --;
					curHistIdx--;
				  }
				  else {
					if (continuePlayback == false)
					  curHistIdx--;
					  
				  }
				  
				}
			  }
			}
		  }
		} // if (reviewMoves != 0)
		
		// Set states for processing a user wanting to move a piece
		switch (gameState) {
		  // State 10 runs at the start of a local player's turn. It clears the pending-move fields
		  // and asks the engine for targets, and engineTargetingComplete then sets the state to
		  // 12. In a turn-based game the state stays at 10 until playerTurn equals mdPlayerTurn.
		  case 10: // Begin User Turn.  Clear the screen, then set to targeting
			itemSelected = 0;
			doingHousekeeping = false;
			lastMovePiece = 0;
			lastMoveEffect = 0;
			lastCapturePiece = 0;
			lastMoveFrom = new Coord(-1,-1);
			lastMoveTo = new Coord(-1,-1);
			
			theEngine.activePlayer = playerTurn;

			lastSequence.Clear();
			
			if ((isTurnBasedGame && playerTurn == mdPlayerTurn) || !isTurnBasedGame)
			{
				gameState = 11;
				viewSetPlayerIndicator(true, playerTurn, scoringMap[playerTurn]);
				theEngine.startTargetingUpdate(gameState);
			}
			break;
		  case 12:
			gameState = 13;
			updateAllTargets();
			viewResetMoveTimer(turnLength);
			
			// A player with no legal target goes into the checkmate and elimination path (97 then
			// 99). This happens even if the player's king is not in check.
			if (theEngine.totalTargets == 0)
			{
			  gameState = 97;
			}
			break;
		  case 13: // Select pieces
			break;
		  // The piece has already been shown at its destination by applyTouch, but the engine has
		  // not been changed yet. The engine is only updated in state 18, after confirmation.
		  case 14: // Move the piece to that location and present confirm buttons
			gameState = 15;
	
			if (!turnTimeout)
			{
			  presentMoveConfirm = true;
			
			  // The confirm buttons appear only on the device whose seat matches the player to
			  // move. A local game shows them every time.
			  if ((isOnlinePlayer == 0) || ( (isOnlinePlayer - 1) == scoringMap[playerTurn]))
			  {
				viewShowHideMoveConfirm(presentMoveConfirm);
			  }
			}
			
			break;
		  case 15: // Wait for confirmation
			break;
		  case 16: // No.  Return the piece(s) to their locations && return to play
			lastSequence.Clear();
			
			presentMoveConfirm = false;
			viewShowHideMoveConfirm(presentMoveConfirm);
			
			Debug.Log("Last move cancelled. Return " + lastMovePiece.ToString() + " to " + lastMoveFrom.x.ToString() + "," + lastMoveFrom.y.ToString() + " with wp1 " + lastWaypoint1.x.ToString() + "," + lastWaypoint1.y.ToString() + " wp2 " + lastWaypoint2.x.ToString() + "," +  lastWaypoint2.y.ToString() + " ME " + lastMoveEffect.ToString() );

			gameState = 17;
			// An effect of 2 is played back as effect 3 when a piece returns. The same
			// substitution is made in review undo, so the reverse animation matches the forward
			// one.
			if (lastMoveEffect == 2)
			  viewMovePiece(lastMovePiece, lastMoveFrom, lastWaypoint1, lastWaypoint2, 3, 1, 1, true);
			else
			viewMovePiece(lastMovePiece, lastMoveFrom, lastWaypoint1, lastWaypoint2, lastMoveEffect, 1, 1, true);
			
			if (lastCapturePiece != 0)
			  viewMovePiece(lastCapturePiece, lastMoveTo, nPt, nPt, 0, 1, 1, true);
			
			lastMoveFrom = new Coord(-1,-1);
			lastMoveTo = new Coord(-1,-1);
			lastMovePiece = 0;
			lastCapturePiece = 0;
			lastMoveEffect = 0;

			// The assignment to 17 above is overwritten here in the same tick, so 17 never lasts
			// long enough for the loop to see it.
			gameState = 13; // Get back in play
			break;
		  case 18: // Yes.  Store last touch
			
			presentMoveConfirm = false;
			viewShowHideMoveConfirm(presentMoveConfirm);
			
			if (turnTimeout) {
				// A timed-out confirmation records a synthetic confirm touch. The touch's player
				// field is the seat number plus 1, the same 1-based form used for UI touches.
				lastSequence.Add(new TouchEvent(12, 0, 0, (short)(scoringMap[playerTurn] + 1)));
			}
		  
			gameState = 19;
			
			// Make the physical changes to the game based on the move, and update history
			bool skipEnd = false;
			bool promoteScreen = false;

			// History is written before the engine move so that fromPos records the piece's old
			// square.
			addPlayHistory(History.historyType.kPieceMove, lastMovePiece, lastMoveEffect, 0, theEngine.positionForPiece(lastMovePiece), lastMoveTo, lastWaypoint1, lastWaypoint2, 0, 0, 0, 0, false, false);
			theEngine.movePieceOfIDToPosition(lastMovePiece, lastMoveTo);
			if (lastCapturePiece != 0) {
			  // A capture is stored as three entries in this order: the captured piece moving off
			  // the board to (-1,0), a graveyard entry naming the capturer, then the score change.
			  // Review undo walks them in the opposite order.
			  addPlayHistory(History.historyType.kPieceMove, lastCapturePiece, 0, 0, theEngine.positionForPiece(lastCapturePiece), new Coord(-1, 0), nPt, nPt, 0, 0, 0, 0, false, false);
			  addPlayHistory(History.historyType.kAddToGraveyard, lastCapturePiece, playerTurn, 0, nPt, nPt, nPt, nPt, 0, 0, 0, 0, false, false);
			  theEngine.movePieceOfIDToPosition(lastCapturePiece, new Coord(-1, 0));
			  // Only movementType 0 draws the captured piece in the graveyard right away. The
			  // kAddToGraveyard history entry is written either way.
			  if (movementType == 0)
				viewAddGraveyardPiece(theEngine.typeForPiece(lastCapturePiece), theEngine.playerForPiece(lastCapturePiece), playerTurn, false);
		 
			  // Scores are indexed by scoring slot, not by seat. In team variations two seats
			  // share one slot, so captures by allies add to the same total.
			  short oldScore = playerScore[scoringMap[playerTurn]];
			  short moveValue = theEngine.valueForPiece(lastCapturePiece);
			  playerScore[scoringMap[playerTurn]] = (short)(oldScore + moveValue);
			  
			  viewSetScoreForPlayer(scoringMap[playerTurn], (short)(oldScore + moveValue), numKings[scoringMap[playerTurn]], Convert.ToInt16(stillAlive[playerTurn]), false);
			  addPlayHistory(History.historyType.kChangeScore, 0, scoringMap[playerTurn], 0, nPt, nPt, nPt, nPt, oldScore, (short)(oldScore + moveValue), numKings[scoringMap[playerTurn]], numKings[scoringMap[playerTurn]], true, true);
			}
		  
			// See if the move was a promote
			if (theEngine.pieceCanPromote(lastMovePiece)) {
			  // A promotion needs the piece to reach the far side of the opponent's corner, either
			  // row 3/10 or column 3/10 within that 4-square band. For example, seat 0 promotes on
			  // x == 10 with y 10..13, or y == 10 with x 10..13. Any other square ends the turn
			  // straight away.
			  if ((playerTurn == 0 && ((lastMoveTo.x == 10 && lastMoveTo.y >= 10 && lastMoveTo.y <= 13) || (lastMoveTo.y == 10 && lastMoveTo.x >= 10 && lastMoveTo.x <= 13))) || 
				  (playerTurn == 1 && ((lastMoveTo.x == 10 && lastMoveTo.y >= 0  && lastMoveTo.y <= 3 ) || (lastMoveTo.y == 3  && lastMoveTo.x >= 10 && lastMoveTo.x <= 13))) || 
				  (playerTurn == 2 && ((lastMoveTo.x == 3  && lastMoveTo.y >= 0  && lastMoveTo.y <= 3 ) || (lastMoveTo.y == 3  && lastMoveTo.x >= 0  && lastMoveTo.x <= 3 ))) || 
				  (playerTurn == 3 && ((lastMoveTo.x == 3  && lastMoveTo.y >= 10 && lastMoveTo.y <= 13) || (lastMoveTo.y == 10 && lastMoveTo.x >= 0  && lastMoveTo.x <= 3 )))) {
				promoteScreen = true;
				promoteLoc = new Coord(lastMoveTo.x, lastMoveTo.y);
			  }
			  else {
				skipEnd = true;
			  }
			}
			else {
			  skipEnd = true;
			}

		  
			if (skipEnd)
				endTurn();
		  
			// A promoting move does not call endTurn here. State 30 calls it once the promotion is
			// chosen, through promoteSelectedPieceCode.
			if (promoteScreen)
				gameState = 30;

			break;
		  
		  case 20: // Begin (Machine) Turn
			gameState = 21;
			lastSequence.Clear();
			
			doingHousekeeping = false;
			viewSetPlayerIndicator(true, playerTurn, scoringMap[playerTurn]);
			
			theEngine.activePlayer = playerTurn;
			theEngine.startTargetingUpdate(gameState);
			break;
		  
		  case 22: // (Machine) Target Calcs
			gameState = 23;
			updateAllTargets();
			viewResetMoveTimer(turnLength);
			
			if (theEngine.totalTargets == 0)
			{
			  gameState = 97;
			}
			else
			  getAIMove();
			
			break; 
		  
		  case 30: // Promote Selected piece
			gameState = 31;
			inPromotion = true;
			
			// Local players are shown the promotion picker. Machine players always promote to code
			// 2, and state 31 waits for any timeout.
			if (playerController[playerTurn] == 0)
			{	
			  viewUntargetAllPieces();
			  viewPresentPromotionForPlayer(playerTurn, promoteLoc);
			}
			else 
			{
			  viewUntargetAllPieces();
			  promoteSelectedPieceCode(2);
			  lastSequence.Add(new TouchEvent(2, 0, 0, (short)(scoringMap[playerTurn] + 1) ) );
			}
			break;
		  
		  case 31: // Potential Timeout
			if (turnTimeout)
			{
			  // On timeout during promotion, the synthetic touch selects type index 0, which
			  // becomes piece code 2, the same choice the machine makes.
			  applyTouch(2, new Coord(0,0), (short)(scoringMap[playerTurn] + 1));
			}
			
			break;
			
		  case 40: // Pre-Get Position Map Positions
			gameState = 41;
			
			// Triggers the map of open locations for a timeout-death situation
			theEngine.setTimeoutTarget();
			itemSelected = theEngine.timeoutPID;
			
			lastSequence.Clear();
			lastSequence.Add(new TouchEvent(1, theEngine.timeoutPID, 0, (short)(scoringMap[playerTurn] + 1) ) );

			break;
			
		  case 41:
			gameState = 42;
			
			if (theEngine.timeoutTarget.tType == 0) // Select a Position, Take It
			{
			  applyTouch(0, theEngine.timeoutTarget.tPos, (short)(scoringMap[playerTurn] + 1) );
			}
			else
			  applyTouch(1, new Coord(theEngine.timeoutTarget.tPieceID, 0), (short)(scoringMap[playerTurn] + 1) );
			break;

		  case 97: // If targets == 0, then set to checkmate
			gameState = 99;
			// Once free movement (fmHasBeenUsed) has been used, elimination gives no king bonus,
			// shows no death animation and removes no pieces. The player is still marked not alive
			// below.
			if (!fmHasBeenUsed) {
			  short theCMPlayer = theEngine.getCMPlayer(playerTurn);
			  
			  viewSetPieceInCheck(theEngine.idForPieceAtPosition(theEngine.kingPosForPlayer(playerTurn)), false, theCMPlayer, false);
			  viewInitCheckmateSequence(theEngine.kingPosForPlayer(playerTurn), theEngine.idForPieceAtPosition(theEngine.kingPosForPlayer(playerTurn)), theCMPlayer);
			}
			break;
			
		  case 99: // If targets == 0, then set to checkmate
			UnityEngine.Debug.Log("Game state = 99");
			
			if (!fmHasBeenUsed) {
			  
			  short theCMPlayer = theEngine.getCMPlayer(playerTurn);
			  
			  // theCMPlayer is -1 when no single player delivered the mate. In that case no one
			  // gets the king's value or a king count.
			  if (theCMPlayer != -1) {
				  short oldScoreCM = playerScore[scoringMap[theCMPlayer]];
				  short oldKingsCM = numKings[scoringMap[theCMPlayer]];
				  
				  short thePieceValue = theEngine.valueForPieceOfType(1);
				  playerScore[scoringMap[theCMPlayer]] = (short)(oldScoreCM + thePieceValue);
				  numKings[scoringMap[theCMPlayer]] ++;
				  
				  viewSetScoreForPlayer(scoringMap[theCMPlayer], (short)(oldScoreCM + thePieceValue), numKings[scoringMap[theCMPlayer]], Convert.ToInt16(stillAlive[theCMPlayer]), false);
				  addPlayHistory(History.historyType.kChangeScore, 0, scoringMap[theCMPlayer], 0, nPt, nPt, nPt, nPt, oldScoreCM, (short)(oldScoreCM + thePieceValue), oldKingsCM, numKings[scoringMap[theCMPlayer]], true, true);
			  }
			  
			  short delayStep = 1;
			  // Remove all eliminated player pieces then continue
			  foreach(KeyValuePair<short, ChessPiece> kvp in theEngine.thePieces)
			  {
				  short tempPID = kvp.Key;
				  ChessPiece aPiece = kvp.Value;
				  // Every piece of the eliminated seat that is still on the board is taken off.
				  // Only the king gets a graveyard entry, credited to the mating player, if there is one.
				  if ( (aPiece.piecePosition.x >= 0) && (aPiece.piecePlayer == playerTurn) )
				  {
					short theType = theEngine.typeForPiece(tempPID);

					addPlayHistory(History.historyType.kPieceMove, tempPID, 0, 0, theEngine.positionForPiece(tempPID), new Coord(-1, 0), nPt, nPt, 0, 0, 0, 0, false, false);
					if ((theType == 1) && (theCMPlayer != -1))
					  addPlayHistory(History.historyType.kAddToGraveyard, tempPID, theCMPlayer, 0, nPt, nPt, nPt, nPt, 0, 0, 0, 0, false, false);

					theEngine.movePieceOfIDToPosition(tempPID, new Coord(-1, 0));
					  // delayStep cycles 1, -1, 0, 1, ... and clampVal turns that into 1, 0, 0, 1.
					  // That plays the move sound on about one piece in three as pieces leave.
					  viewMovePiece(tempPID, new Coord(-1, 0), nPt, nPt, 0, clampVal(delayStep, 0, 1), 1, false);
					  delayStep++;
					  if (delayStep > 1)
						delayStep = -1;
					
					// Go to graveyard if this is a piece that will stay out of play (eliminated, not through checkmating)
					if ((theType == 1) && (theCMPlayer != -1))
					  viewAddGraveyardPiece(theEngine.typeForPiece(tempPID), theEngine.playerForPiece(tempPID), theCMPlayer, false);
				  }
			  }
			}
			  
			stillAlive[playerTurn] = false;
			short oldScoreElim = playerScore[scoringMap[playerTurn]];
			viewSetScoreForPlayer(scoringMap[playerTurn], oldScoreElim, numKings[scoringMap[playerTurn]], Convert.ToInt16(stillAlive[playerTurn]), false);
			addPlayHistory(History.historyType.kChangeScore, 0, scoringMap[playerTurn], 0, nPt, nPt, nPt, nPt, oldScoreElim, oldScoreElim, numKings[scoringMap[playerTurn]], numKings[scoringMap[playerTurn]], true, false);
			
			// If this is a T-P game, decrease the time per move based on # of players left in the game
			if (tlProgressive)
			{
			  short playersAlive = 0;
			  for (short i = 0; i < 4; i++)
			  {
				if (stillAlive[i])
				  playersAlive++;
			  }
			  // Progressive turn length drops 15 s when three players remain and another 10 s at
			  // two. With 75 s the result is 60 s, then 50 s. The reduction runs on every
			  // elimination, including the one at the same player count.
			  if (playersAlive == 3)
				turnLength -= 15;
			  if (playersAlive == 2)
				turnLength -= 10;
			}
			
			Debug.Log("Executing endTurn()");
			endTurn();
			break;
		  case 101: // Game Over, Declare Winners or Draw
			gameState = 102;
			gameHasEnded = true;
			doingHousekeeping = false;
			
			if (isOnlinePlayer > 0)
			{
			  updateBigScoreboard();
			}
			showVictory();
			break;
		  case 102: 
			// The state stays at 102 until review is closed, so the final board can still be
			// replayed before gameIsOver locks input.
			if (gameHasEnded && !inReview) {
			  gameIsOver = true;
			  gameState = 103;
			}
			break;
		  case 103: // Wait, then replay or push to Online Menu
			gameState = 104;
			break;
		  case 800: // Go to main menu
			gameState = 0;

			endGame = false;
			gameIsOver = false;
			gameHasEnded = false;
			movementType = 0;
			fmHasBeenUsed = false;
			inReview = false;
			reviewMoves = 0;
			
			if (gameTimer != null)
			gameTimer.Enabled = false;

			viewGoToMainMenu();
			break;
			
		  case 999: // Start the restart game process
			  resetGame = false;
			  gameIsOver = false;
			  gameHasEnded = false;
			  endGame = false;
			  movementType = 0;
			  fmHasBeenUsed = false;
			  inReview = false;
			  reviewMoves = 0;
			  
			  // awaitingReset sends every later tick to state 1000, where preInitGame rebuilds the
			  // default setup from the hold* values.
			  awaitingReset = true;

			  viewSetPieceInCheck(theEngine.idForPieceAtPosition(theEngine.kingPosForPlayer(0)), false, 0, false);
			  viewSetPieceInCheck(theEngine.idForPieceAtPosition(theEngine.kingPosForPlayer(1)), false, 0, false);
			  viewSetPieceInCheck(theEngine.idForPieceAtPosition(theEngine.kingPosForPlayer(2)), false, 0, false);
			  viewSetPieceInCheck(theEngine.idForPieceAtPosition(theEngine.kingPosForPlayer(3)), false, 0, false);
			  viewDestroyGraveyards();
			  gameState = 1000;
			  break;
		  case 1000: // Restart game, return to title
			awaitingReset = false;
						
			gameState = 0;
			if (gameTimer != null) {
				gameTimer.Enabled = false;
				theEngine.resetBoard();
			}
			
			preInitGame();

			break;
		  default: 
			break;
		} // end switch (gameState)
	  }
	}
	
	/// <summary>
	/// Missed turns are played by controller 2 while catching up. Otherwise the engine uses the
	/// seat's own controller type as the AI setting.
	/// </summary>
	public void getAIMove() {
	UnityEngine.Debug.Log("Current Player Turn = " + playerTurn.ToString() + ". Player Controller = " + playerController[playerTurn].ToString() );
	  theEngine.activePlayer = playerTurn;
	  aiIsWorking = true;
	  if (catchingUpMissedTurns)
		theEngine.startAIEngine(2, stillAlive[0], stillAlive[1], stillAlive[2], stillAlive[3]);
	  else
	  {
		theEngine.startAIEngine(playerController[playerTurn], stillAlive[0], stillAlive[1], stillAlive[2], stillAlive[3]);
	  }
	  
	}

	public void engineAIHasMove(short aiMovePieceID, Coord aiMoveToPos, Coord aiWaypoint1, Coord aiWaypoint2, short aiMoveAttr) {
	  
	  bool skipEnd = false;
	  bool promoteScreen = false;

	  // AI results that arrive after a reset request are ignored. aiIsWorking also stays set in
	  // that case.
	  if (gameState != 999) // if a reset has been asked for
	  {
		UnityEngine.Debug.Log("AI Has Move " + aiMovePieceID.ToString() + " to " + aiMoveToPos.x.ToString() + "," + aiMoveToPos.y.ToString() );
		if (aiMovePieceID > 0) {
		  viewSetPlayerIndicator(false, 0, 0);

		  // The capture is read from the destination square before the mover is placed there,
		  // which would otherwise replace what that square reports.
		  short capturePiece = theEngine.idForPieceAtPosition(aiMoveToPos);
		  
		  lastSequence.Add(new TouchEvent(1, aiMovePieceID, 0, (short)(scoringMap[playerTurn] + 1) ) );
		  
		  addPlayHistory(History.historyType.kPieceMove, aiMovePieceID, aiMoveAttr, 0, theEngine.positionForPiece(aiMovePieceID), aiMoveToPos, aiWaypoint1, aiWaypoint2, 0, 0, 0, 0, false, false);
		  theEngine.movePieceOfIDToPosition(aiMovePieceID, aiMoveToPos);
		  viewMovePiece(aiMovePieceID, aiMoveToPos, aiWaypoint1, aiWaypoint2, aiMoveAttr, 1, 1, false);

		  if (capturePiece != 0) {
			lastSequence.Add(new TouchEvent(1, capturePiece, 0, (short)(scoringMap[playerTurn] + 1) ) );
			
			addPlayHistory(History.historyType.kPieceMove, capturePiece, 0, 0, theEngine.positionForPiece(capturePiece), new Coord(-1, 0), nPt, nPt, 0, 0, 0, 0, false, false);
			addPlayHistory(History.historyType.kAddToGraveyard, capturePiece, playerTurn, 0, nPt, nPt, nPt, nPt, 0, 0, 0, 0, false, false);
			
			// The AI path parks captured pieces at (-1,-1), while the human path uses (-1,0). Both
			// have x < 0, which is how other code checks that a piece is off the board.
			theEngine.movePieceOfIDToPosition(capturePiece, new Coord(-1, -1));

			// View updates for a capture
			viewMovePiece(capturePiece, new Coord(-1, -1), nPt, nPt, 0, 1, 1, false);
			viewAddGraveyardPiece(theEngine.typeForPiece(capturePiece), theEngine.playerForPiece(capturePiece), playerTurn, false);

			short oldScore = playerScore[scoringMap[playerTurn]];
			short moveValue = theEngine.valueForPiece(capturePiece);
			playerScore[scoringMap[playerTurn]] = (short)(oldScore + moveValue);
			
			viewSetScoreForPlayer(scoringMap[playerTurn], (short)(oldScore + moveValue), numKings[scoringMap[playerTurn]], Convert.ToInt16(stillAlive[playerTurn]), false);
			addPlayHistory(History.historyType.kChangeScore, 0, scoringMap[playerTurn], 0, nPt, nPt, nPt, nPt, oldScore, (short)(oldScore + moveValue), numKings[scoringMap[playerTurn]], numKings[scoringMap[playerTurn]], true, true);
		  }
		  else {
			lastSequence.Add(new TouchEvent(0, aiMoveToPos.x, aiMoveToPos.y, (short)(scoringMap[playerTurn] + 1) ) );
		  }
		  
		  lastSequence.Add(new TouchEvent(12, 0, 0, (short)(scoringMap[playerTurn] + 1) ) );
		  
		  // See if the move was a promote
		  if (theEngine.pieceCanPromote(aiMovePieceID)) {
			if ((playerTurn == 0 && ((aiMoveToPos.x == 10 && aiMoveToPos.y >= 10 && aiMoveToPos.y <= 13) || (aiMoveToPos.y == 10 && aiMoveToPos.x >= 10 && aiMoveToPos.x <= 13))) || 
				(playerTurn == 1 && ((aiMoveToPos.x == 10 && aiMoveToPos.y >= 0  && aiMoveToPos.y <= 3 ) || (aiMoveToPos.y == 3  && aiMoveToPos.x >= 10 && aiMoveToPos.x <= 13))) || 
				(playerTurn == 2 && ((aiMoveToPos.x == 3  && aiMoveToPos.y >= 0  && aiMoveToPos.y <= 3 ) || (aiMoveToPos.y == 3  && aiMoveToPos.x >= 0  && aiMoveToPos.x <= 3 ))) || 
				(playerTurn == 3 && ((aiMoveToPos.x == 3  && aiMoveToPos.y >= 10 && aiMoveToPos.y <= 13) || (aiMoveToPos.y == 10 && aiMoveToPos.x >= 0  && aiMoveToPos.x <= 3 )))) {
			  
			 promoteScreen = true;
			}
			else {
			  skipEnd = true;
			}
		  }
		  else {
			skipEnd = true;
		  }
		  
		}
		
		aiIsWorking = false;
		
		if (skipEnd)
			endTurn();
			
		if (promoteScreen) {
			// Note that we currently don't support promotions during a B2B game.  We have no facility for it.
			itemSelected = aiMovePieceID;
			gameState = 30;
		}
	  }
	}





	/// <summary>
	/// Ends the current move. The state stays at 51 until finishTurn chooses the next state, either
	/// directly or after the engine's checkmate pass calls engineCheckmateUpdateComplete.
	/// </summary>
	public void endTurn() { 
	 // Note that B2B FFA games cannot update while a FB Turn is in process (the user must wait)
	  gameState = 51;
	  viewStopMoveTimer();
	  
	  viewRemoveAllTargets();
	  viewUntargetAllPieces();
	  viewSetPlayerIndicator(false, 0, 0);
	  
	  turnTimeout = false;
	  doingHousekeeping = true;
	  
	  // Calc checkmate states, which will call finishTurn afterwards
	  // Only operate on the checkmate calc if the game is still in classic mode
	  if (fmHasBeenUsed) {
		finishTurn();
	  }
	  else {
		theEngine.startCheckmateUpdate(stillAlive[0], stillAlive[1], stillAlive[2], stillAlive[3], playerTurn);
	  }
	}
	
  public void engineCheckChangeState(bool newState, Coord pos, short player, short newBy, bool oldState, short oldBy)
  {
	// Check changes are drawn and recorded only in movementType 0. They are stored as kKingInCheck
	// entries with old and new state and attacker so review can play them in both directions.
	if (movementType == 0) {
	  
	  // This will eventually move into the View, and need a positional argument for identifying the piece
	  short pieceAtPos = theEngine.idForPieceAtPosition(pos);
	  
	  if (pieceAtPos != 0) {
		viewSetPieceInCheck(theEngine.idForPieceAtPosition(pos), newState, newBy, false);
		
		addPlayHistory(History.historyType.kKingInCheck, 0, player, 0, nPt, nPt, nPt, nPt, oldBy, newBy, 0, 0, oldState, newState);
	  }
	}
  }
	  
  public void engineCheckmateUpdateComplete()
  {
	UnityEngine.Debug.Log("Checkmate update complete.");
	finishTurn();
  }
  
	/// <summary>
	/// Works out the next player, turn number and state, but applies them only through
	/// postFinishTurn. Online play (isOnlinePlayer &gt; 0) never calls it here, so the pending
	/// values wait for an outside confirmation.
	/// </summary>
	public void finishTurn() {
	  // Count up number of players left, tally scores, and get the winning player(s)
	  short countPlayers = 0;
	  short winningScore = -1;
	  
	  winningPlayer = -1;
	  tieCondition  = false;
	  
	  for (short index  = 0; index < 4; index ++) {
		// Controller changes made during a turn (changeControllerForPlayer) take effect only here,
		// at the end of the turn.
		playerController[index] = playerControllerTemp[index];
		if (stillAlive[index]) {
		  // With winningScore starting at -1, the first alive player always leads. A later equal
		  // score marks a tie, and a strictly higher score clears it.
		  if (playerScore[scoringMap[index]] == winningScore)
			tieCondition = true;
		  
		  if (playerScore[scoringMap[index]] > winningScore) {
			winningPlayer = scoringMap[index];
			winningScore = playerScore[scoringMap[index]];
			tieCondition = false;
		  }

		  countPlayers ++;
		}
	  }
	  
	  // If this is teams and only 1 team is left
	  if ( (gameVariation > 1) && (countPlayers == 2) ) 
		tieCondition = false;
	  
	  // Unselect pieces (turn off target lights)
	  
	  selectPieceOfID(0);
	  
	  if (playHistory.Count > 0 & !inReview) {
		// There's history to show, offer it up to the player
		viewShowRewindButton(true);
	  }
	  
	  updatePlayerRatings();
	  updateBigScoreboard();
	  
	  bool gameDecided = false;
	  
	  // The game ends when one player is left in free-for-all, or two in a team variation. This
	  // assumes the two survivors are allies. Once free movement has been used, play continues.
	  if ((gameVariation == 1 && countPlayers == 1) || (gameVariation > 1 && countPlayers == 2))
	  {
		if (!fmHasBeenUsed) // Force the game unto fast motion if the player wants to play one more turn
		{
		  nextGameState = 101;
		  nextPlayerTurn = playerTurn;
		  nextTurnCounter = turnCounter;       
		  gameDecided = true;
		}
	  }
	  
	  if (!gameDecided)
	  {
		// Check the next player turn and if turnCounter has been exceeded
		
		bool lookingForNextPlayer = true;
		nextPlayerTurn = playerTurn;
		nextTurnCounter = turnCounter;
		
		while (lookingForNextPlayer) {
		  
		  // Start a new player
		  nextPlayerTurn ++;
		  if (nextPlayerTurn > 3)
			nextPlayerTurn = 0;
		  // The turn number goes up each time the search passes the starting seat. For example,
		  // starting at seat 2, moving from seat 1 to seat 2 starts the next turn.
		  if (nextPlayerTurn == startingPos)
			nextTurnCounter ++;
		  
		  // Set the game state if a player is alive (by manner of size - return if !0)
		  if (stillAlive[nextPlayerTurn]) 
			lookingForNextPlayer = false;
		}
		
		// We can't end the game because of a tie, so carry on
		if ((gameLength != 0) && (nextTurnCounter > gameLength) && (!fmHasBeenUsed))
		{ 
		  nextTurnCounter --;
		  nextGameState = 101; // Game Over	
		}

		else
		{
		  if (playerController[nextPlayerTurn] > 0)
			nextGameState = 20; // Machine Player
		  else
			nextGameState = 10; // Local Player
		}
	  }
	  
	  if (isOnlinePlayer > 0) {

	  }
	  else
		postFinishTurn(true);
		
	  
	}
	
	public void postFinishTurn(bool updateSuccessful) {
	  if (updateSuccessful) {
		turnCounter = nextTurnCounter;
		playerTurn = nextPlayerTurn;
		gameState = nextGameState;
		// Turn numbers above gameLength are not shown. With gameLength 0 this condition is only
		// true for turn 0 or below, so after startup the counter updates only through other calls.
		if (turnCounter <= gameLength)
			viewSetTurnCounter(turnCounter, gameLength);
	  }
	}
	
	
	// ==============================================
	// Scoring Functions
	// ==============================================
	public void sortPlayerRatings ()
	{
	  short index = 0;
	  
	  while(index < 3) {
		if (playerRatingScore[(index + 1)] > playerRatingScore[index]) {
		  // switch positions in all underlying array
		  int tScore          = playerRatingScore[index];
		  short tPlayer       = playerRatingPlayer[index];
		  short tPosition     = playerRatingPosition[index];
		  
		  playerRatingScore[(index)]   = playerRatingScore[(index + 1)];
		  playerRatingPlayer[(index)]  = playerRatingPlayer[(index + 1)];
		  playerRatingPosition[(index)]= playerRatingPosition[(index + 1)];

		  playerRatingScore[(index + 1)]   = tScore;
		  playerRatingPlayer[(index + 1)]  = tPlayer;
		  playerRatingPosition[(index + 1)]= tPosition;
		  
		  index = 0;
		}
		else {
		  index++;
		}
	  }
	}
	
	public void updatePlayerRatings() {
	  
	  short aliveA = 0;
	  short aliveB = 0;
	  
	  short[] vpArray = new short[4];
	  vpArray[0]   = 5;
	  vpArray[1]   = 3;
	  vpArray[2]   = 2;
	  vpArray[3]   = 1;
	  
	  // Assign scores
	  if (gameVariation == 1) {
		for (short index = 0; index < 4; index++) {
		  if (scoringMap[index] != -1) {
			// The rating key puts survival first, then score, then kings. For example, alive with
			// a score of 12 and 1 king gives 10000 + 120 + 1 = 10121.
			playerRatingScore[index]    = 10000 * Convert.ToInt16(stillAlive[index]) + 10 * playerScore[scoringMap[index]] + numKings[scoringMap[index]];
			playerRatingPlayer[index]   = scoringMap[index];
			playerRatingPosition[index] = index;
		  }
		  else {
			playerRatingScore[index]    = -1;
			playerRatingPlayer[index]   = -1;
			playerRatingPosition[index] = -1;
		  }
		}
	  }
	  else { // (gameVariation > 1)
		for (short index = 0; index < 4; index++) {
		  if ((scoringMap[index] == 0) && (stillAlive[index])) {
			aliveA++;
		  }
		  if ((scoringMap[index] == 1) && (stillAlive[index])) {
			aliveB++;
		  }
		}
		
		// ScoreMap[] is by player, not by scoringMap[] value!!  Careful
		int teamScoreA = 10000 * clampVal(aliveA, 0, 1) + 10 * playerScore[0] + numKings[0];
		int teamScoreB = 10000 * clampVal(aliveB, 0, 1) + 10 * playerScore[1] + numKings[1];

		for (short index = 0; index < 4; index++) {
		  if (scoringMap[index] == 0) {
			playerRatingScore[index]    = teamScoreA;
			playerRatingPlayer[index]   = 0;
			playerRatingPosition[index] = index;
		  }
		  else {
			playerRatingScore[index]    = teamScoreB;
			playerRatingPlayer[index]   = 1;
			playerRatingPosition[index] = index;
		  }
		}
	  }


	  sortPlayerRatings();
	  
	  // Assign GS ranking	
	  short tieCounter = 0; // keep track of last score total for ties
	  int lastValue   = -2;
	  
	  if (gameVariation == 1) {
		// Ranks are assigned from the top down. Each new score value takes its 1-based position
		// as its rank, and equal scores share the better rank. VPs come from vpArray by rank
		// {5,3,2,1}, plus kings, plus 1 if still alive, plus 1.
		for (short index = 0; index < 4; index++) {
		  if (playerRatingPlayer[index] != -1) {
			if (playerRatingScore[index] != lastValue)
			  tieCounter = (short)(index + 1);
			
			playerRatingRank[index] = tieCounter;
			playerRatingVPs[index]  = (short)(vpArray[tieCounter - 1] + numKings[playerRatingPlayer[index]] + Convert.ToInt16(stillAlive[playerRatingPosition[index]]) + 1);
			lastValue = playerRatingScore[index];
		  }	
		}
	  }
	  else {
		

		// With only two distinct team keys the counter drops from 3 to 2 and then 1. Equal team
		// keys give both teams rank 2.
		tieCounter = 3; // only two teams, so we stop at 3
		for (short index = 3; index >= 0; index--) {
		  if (playerRatingScore[index] != lastValue)
			tieCounter --;

		  playerRatingRank[index] = tieCounter;
		  if (playerRatingPlayer[index] == 0)
			playerRatingVPs[index] = (short)(vpArray[tieCounter - 1] + numKings[playerRatingPlayer[index]] + aliveA + 2);
		  else
			playerRatingVPs[index] = (short)(vpArray[tieCounter - 1] + numKings[playerRatingPlayer[index]] + aliveB + 2);
			
		  lastValue = playerRatingScore[index];	
		}
	  }

	  // Add playerPieceCapture here
	  
	  // Zero out array totals first
	  for (short index = 0; index < 72; index ++) {
		playerPieceCapture[index] = 0;
	  }
	  
	  short capturePos = 0;
	  for (short index = 0; index < playHistory.Count; index++) {
		  if (playHistory[index].histType == History.historyType.kAddToGraveyard) {
			  short capturedBy = playHistory[index].value1;
			  short pID  = playHistory[index].pieceID;
			  short pPos = theEngine.playerForPiece(pID);
			  short pTyp = theEngine.typeForPiece(pID);
			
			  // This converts the victim's absolute seat into one of the capturer's three opponent
			  // slots by dropping the capturer's own seat from 0..3. For example, for capturer 1
			  // the victims 0, 2 and 3 map to slots 0, 1 and 2.
			  switch(capturedBy) {
				case 0:
					capturePos = (short)(pPos - 1);
					break;
				case 1:
					if (pPos == 0)
					  capturePos = pPos;
					else
					  capturePos = (short)(pPos - 1);
					break;
				case 2:
					if (pPos == 3)
					  capturePos = (short)(pPos - 1);
					else
					  capturePos = pPos;
					break;
				case 3:
					capturePos = pPos;
					break;
				default:
					break;
			  }
		  
			  // The graveyard entry's value1 is the capturing seat.
			  playerPieceCapture[capturedBy * 18 + capturePos * 6 + (pTyp - 1)] ++;
		  }
	  }
	}
	
	/// <summary>
	/// Returns val limited to the range lowV..highV.
	/// </summary>
	public short clampVal(short val, short lowV, short highV)
	{
	  if (val < lowV)
		return lowV;
	  if (val > highV)
		return highV;
	  
	  return val;
	}
   
	// ==============================================
	// UI Translators
	// ==============================================
	public void updateAllTargets() {

	  viewRemoveAllTargets();
	  
	  if (itemSelected == 0) {
		string pieces = string.Empty;
		foreach(KeyValuePair<short, ChessPiece> kvp in theEngine.thePieces)
		{
		  short tempPID = kvp.Key;
		  if ( (theEngine.numTargetsForPiece(tempPID) != 0) && (theEngine.playerForPiece(tempPID) == playerTurn) ) {
			// Piece IDs are appended with no separator. The view has to split this string using
			// its own knowledge of ID width (IDs here have three digits).
			pieces += tempPID.ToString();
		  }
		}
		
		// Store it for replay
		lastTargetingString = pieces;
		viewTargetPieces(pieces);
	  }
	  else if (itemSelected < 300) { // shows only the item selected
		viewSelectPieceOfID(itemSelected);
		
		foreach(Target theTarget in theEngine.targetingListForPiece(itemSelected))
		{
		  Coord pos = new Coord(theTarget.tPos.x, theTarget.tPos.y);
		  switch (theTarget.tType) {
			case 0: // Occupies (Not a capture portion of a move)
			  viewSetNewTargetAt(pos);
			  break;
			case 1: // Capture
			  viewSetPieceAttackable(theTarget.tPieceID, playerTurn);
			  break;
			default: break;
		  }
		}
	  }
	}

	public void engineTargetingComplete(short theState) {
	  // The engine returns the state it was started with. Adding 1 moves 10/11 to 12 and 20/21 to
	  // 22, so targeting is always started with the odd "waiting" state.
	  gameState = (short)(theState + 1);
	}

	public void updateBigScoreboard() {
	  // Disabled for demo mode
	  if (!inDemoMode) {
		  
		string hString = string.Empty;
		short j   = 0;
		short i;
		short pos;

		bool[] hitMap = new bool[]{false, false, false, false};
		
		for (short scorePos = 0; scorePos < numPlayers; scorePos++) {
		  
		  // gets the player in the rating order, can range 0 - 3
		  hString = string.Empty;
		  // The capture table is indexed by seat (pos), while the score, kings, rank and VPs below
		  // are indexed by rank order (scorePos).
		  pos = playerRatingPosition[scorePos];
		  
		  short h, k, l, n;
		  string statsStr, scoreStr;
		  
		  for (h = 0; h < 3; h++) {
			i = 0;
			// Maps each of the three opponent slots h to a board-relative column j from 0 to 3,
			// skipping the viewer's own column. The captured piece code j*6+k therefore places the
			// victim from this seat's point of view.
			switch(pos) {
			  // given positional player (pos), need to map the scoring players accordingly (table starts with left-hand player as 0 and increments left to right
			case 0: // top player, views the left-handed player as 0 and the right-handed player as 2
			  j = (short)(h + 1);
			  break;
			case 1: // left-hand player
			  if (h == 0)
				j = h;
			  else
				j = (short)(h + 1);
			  break;
			case 2: // bottom player
			  if (h == 2)
				j = (short)(h + 1);
			  else
				j = h;                            
			  break;
			case 3: // right-hand player
			  j = h;
			  break;
			default:
			  break;
			};
			
			for (k = 0; k < 6; k++) {
			  for (l = 0; l < playerPieceCapture[pos * 18 + h * 6 + k]; l++) {
				hString += (j * 6 + k).ToString("00");
				i ++;
			  }
			}
			
			// Each opponent block is padded to 16 two-digit entries with "99", so each block is 32
			// characters. Capturing more than 16 pieces from one opponent would make the block
			// longer.
			for (n = 0; n < (16-i); n++) {
			  hString += "99";
			}
		  }
		  
		  statsStr = "00000"; // This is just a spacer in case we need a card;
		  statsStr = statsStr + "000.0";      // Margin of victory percent for FFA. x/16 for 2v2
		  statsStr = statsStr + "0.0000.0000.0000.00.0";
		  statsStr = statsStr + "00000";
		  statsStr = statsStr + " ";          // A final spacer in case an address is needed.

		  scoreStr        = playerScore[playerRatingPlayer[scorePos]].ToString("000");
		  scoreStr        = (scorePos.ToString() + playerRatingPlayer[scorePos].ToString() + pos.ToString() + scoreStr);
		  // Message layout: rank position, rating player, seat, score (3 digits), kings, alive
		  // flag, rank, VPs (2 digits), three 32-character capture blocks, then the stats spacer.
		  scoreStr        = scoreStr + numKings[playerRatingPlayer[scorePos]].ToString() + Convert.ToInt16(stillAlive[pos]).ToString() + playerRatingRank[scorePos].ToString();
		  scoreStr        = (scoreStr + playerRatingVPs[scorePos].ToString("00") + hString + statsStr);
		  
		  viewUpdateBigScoreboard(scoreStr);	
		}
	  }
	}

	public void showVictory() {
	  // Disabled for demo mode
	  if (!inDemoMode) {
		  string winStr;
		  
		  // The winner string is the leading seat's digit followed by every seat whose rating key
		  // is equal. Several digits mean a shared win.
		  int tieCheck = playerRatingScore[0];
		  winStr = playerRatingPosition[0].ToString();
		  
		  for (short index = 1; index < numPlayers; index ++) {
			if (playerRatingScore[index] == tieCheck) { // We have a tie
			  winStr += playerRatingPosition[index].ToString();
			}
		  }
		  
		  viewShowVictory(winStr);
	  }
	}
	
	// ==============================================
	// View Functions
	// ==============================================
	public void viewSetGoToGameplayImmediate(bool immediateFlag)
	{
		AssertCCEvent("Controller","SetGotoGameplayImmediate", (Convert.ToInt16(immediateFlag).ToString() ) );
	}
		
	public void viewSetGameCenterEnabled(bool enabled)
	{
		AssertCCEvent("GUI","SetGameCenterEnabled", (Convert.ToInt16(enabled).ToString() ) );
	}
	
	public void viewSetTitlePref(bool titlePref)
	{
		AssertCCEvent("Controller","SetTitlePref", (Convert.ToInt16(titlePref).ToString() ) );
	}
	
	public void viewSetGameQuality(short quality) 
	{
	  AssertCCEvent("Delegate","SetGameQuality", (quality.ToString() ) );
	}

	public void viewSendEngineReady(bool showHints) {
	  AssertCCEvent("GUI","EngineReady", (Convert.ToInt16(showHints).ToString() ) );
	}

	public void sendGameVars() {
	  // Disabled for demo mode
	  if (!inDemoMode) {
		// Six digits: player count, variation, then the seat for each of the four scoring slots.
		// An unused slot (-1) shows as "9", so every slot is one digit.
		string theGameVars = numPlayers.ToString("0") + gameVariation.ToString("0") + playerMap[0].ToString("0;9") + playerMap[1].ToString("0;9") + playerMap[2].ToString("0;9") + playerMap[3].ToString("0;9");
		AssertCCEvent("Delegate","RecGameVars", (theGameVars ));
	  }
	}
	
	public void viewRotateToPlayer(string thePlayer) {
		AssertCCEvent("Delegate","RotateToPlayer", (thePlayer ));
	}

	/// <summary>
	/// Message: three-digit ID, two-digit x and y, one-digit type.
	/// </summary>
	public void enablePieceOfID(short pID) {
	  
	  string strGVars = pID.ToString("000") + theEngine.positionForPiece(pID).x.ToString("00") + theEngine.positionForPiece(pID).y.ToString("00") + theEngine.typeForPiece(pID).ToString("0");
	  AssertCCEvent("Delegate","EnablePiece", (strGVars ));
	}
	
	public void viewDestroyGraveyards() {
	  unityAnimating++;
	  AssertCCEvent("Delegate","DestroyGraveyards", (string.Empty ));
	}
	
	public void viewEnableBroadcast(short opPos) {
	  AssertCCEvent("Delegate","EnableBroadcast", (opPos.ToString() ));
	}

	public void viewSelectPieceOfID(short pID) {
	  if (!inReview)
	  {
		AssertCCEvent("Piece" + pID.ToString(), "SelectPiece", (string.Empty ));
	  }
	}
	
	public void viewDeselectPieceOfID(short pID) {
	  if (!inReview)
	  {
		AssertCCEvent("Piece" + pID.ToString(), "DeselectPiece", (string.Empty ));
	  }
	}

	public void viewTargetPieceOfID(short pID) {
	  if (!inReview)
	  {
		AssertCCEvent("Piece" + pID.ToString(), "TargetPiece", (string.Empty ));
	  }
	}
	
	public void viewUntargetPieceOfID(short pID) {
	  if (!inReview)
	  {
		AssertCCEvent("Piece" + pID.ToString(), "UntargetPiece", (string.Empty ));
	  }
	}

	public void viewTargetPieces(string sendTargets)
	{
	  if (!inReview & !fmHasBeenUsed)
	  {
		AssertCCEvent("Delegate","TargetPieces", (sendTargets ));
	  }
	}
	
	public void viewSetNewTargetAt(Coord newPos) {
	  if (!inReview)
	  {
		AssertCCEvent("Delegate","SetupTarget", (newPos.x.ToString("00") + "," + newPos.y.ToString("00") ));
	  }
	}
	
	public void viewSetPieceAttackable(short pID, short player) {
	  if (!inReview)
	  {
		AssertCCEvent("Piece" + pID.ToString(), "SetAttackable", (player + 1).ToString() );
	  }
	}

	public void viewSetScoreForPlayer(short player, short score, short kings, short alive, bool fromReview) {
	  // Disabled for demo mode
	  if (!inDemoMode) {
		// Message: one-digit scoring slot, three-digit score, kings digit and alive digit. A score
		// above 999 makes the message longer.
		AssertCCEvent("Scoring","SetScore", (player.ToString("0") + score.ToString("000") + kings.ToString("0") + alive.ToString("0") ));
	  }
	}
	
	public void viewPresentPromotionForPlayer(short player, Coord theLoc) {
	  AssertCCEvent("Promote", "PresentPromotion", (player.ToString() + theLoc.x.ToString("00") + theLoc.y.ToString("00") ));
	}

	
	public void viewRemoveAllTargets() {
	  if (!inReview)
	  {
		AssertCCEvent("Delegate","RemoveAllTargets", (string.Empty ));
	  }
	}
	
	public void viewUntargetAllPieces() {
	  if (!inReview)
	  {
		AssertCCEvent("Delegate","UntargetAllPieces", (string.Empty ));
	  }
	}
	
	public void viewInitCheckmateSequence(Coord theKingPos, short kingID, short theCMPlayer) {
	  if (!inReview)
	  {
		unityAnimating++;
		AssertCCEvent("Delegate","DoDeathKnell", (theKingPos.x.ToString("00") + theKingPos.y.ToString("00") + kingID.ToString() + theCMPlayer.ToString() ));
	  }
	}
	
	public void viewShowHideMoveConfirm(bool show) {
	  AssertCCEvent("Scoring", "ShowHideMoveConfirm", (Convert.ToInt16(show).ToString() ));
	}
	
	public void viewChangePieceOfID(short pID, short toPType, bool fromReview) {
	  // Review replay passes fromReview so its animations still play while normal view updates are
	  // blocked during review.
	  if (!inReview || fromReview)
	  {
		unityAnimating++;
		
		// Disabled for demo mode
		if (!inDemoMode) {
		  AssertCCEvent("Promote", "DismissPromotion", (string.Empty ));
		}
		
		// The final digit marks a replayed change so the view can tell it apart from a live
		// promotion.
		string replStr = pID.ToString() + toPType.ToString();
		if (fromReview)
		  replStr += "1";
		else
		  replStr += "0";
		AssertCCEvent("Delegate", "ChangePieceTo", (replStr ));
	  }
	}
	
	public void viewSetTurnCounter(short turn, short len) {
	  // Disabled for demo mode
	  if (!inDemoMode) {
		if (len == 0) {
		  AssertCCEvent("Scoring","SetTurn", (turn.ToString() ));
		}
		else
		  AssertCCEvent("Scoring","SetTurn", (turn.ToString() + "/" + len.ToString() ));
	  }
	}

	
	public void viewResetMoveTimer(short tLen) {
	  // Disabled for demo mode
	  if (!inDemoMode) {
		AssertCCEvent("Scoring","ResetMoveTimer", (tLen.ToString() ));
	  }
	}
	
	public void viewStopMoveTimer() {
	  // Disabled for demo mode
	  if (!inDemoMode) {
		AssertCCEvent("Scoring","StopMoveTimer", (string.Empty ));
	  }
	}

	public void viewGoToMainMenu() {
		AssertCCEvent("Delegate","GoToMainMenu", (string.Empty ));
	}
	
	public void viewSetPlayerIndicator(bool on, short player, short pos) {
	  // Disabled for demo mode
	  if (!inDemoMode) {
		if (on) {
		  AssertCCEvent("Scoring","SetPlayerIndicator", ((player + 1).ToString("0") + pos.ToString("0") ));
		}
		else {
		  AssertCCEvent("Scoring","SetPlayerIndicator", ("0-1" ));
		}
	  }
	}
	
	public void viewMovePiece(short pID, Coord newPos, Coord wp1, Coord wp2, short theEffect, short soundOn, short animSpeed, bool fromReview) {

	  if (!inReview || fromReview)
	  {
		Debug.Log("View Move Piece " + pID.ToString() );
		unityAnimating++;
		
		short uiOrder = 0;
		
		// uiOrder is set to 1 when a piece leaves the board right after an effect-2 move, so the
		// view can order the capture around that move's animation.
		if ( (newPos.x < 0) && (lastPieceMoveEffect == 2) )
		  uiOrder = 1;
		  
		// The "00;-0" format writes non-negative values as two digits and negative values as "-"
		// plus one digit. Off-board -1 is therefore still two characters, for example "-1".
		string dataString = newPos.x.ToString("00;-0") + "," + newPos.y.ToString("00;-0") + theEffect.ToString("0") + soundOn.ToString("0") + animSpeed.ToString("0") + "," ;
		dataString = dataString + wp1.x.ToString("00;-0") + wp1.y.ToString("00;-0") + "," + wp2.x.ToString("00;-0") + wp2.y.ToString("00;-0") + "," + uiOrder.ToString() ;
		
		AssertCCEvent("Piece" + pID.ToString(), "MovePieceTo", (dataString ));
		
		lastPieceMoveEffect = theEffect;
	  }
	}
	
	public void viewAddGraveyardPiece(short type, short player, short toPlayer, bool fromReview) {
	  if (!inReview || fromReview)
	  {
		AssertCCEvent("Delegate","AddGraveyardPiece", ((toPlayer.ToString("0")) + type.ToString("0") + player.ToString("0") ));
	  }
	}
	
	public void viewRemoveGraveyardPiece(short type, short player, short fromPlayer) {
	  AssertCCEvent("Delegate","RemoveGraveyardPiece", ((fromPlayer.ToString("0")) + type.ToString("0") + player.ToString("0") ));
	}
	
	public void viewSetPieceInCheck(short pID, bool check, short checkedBy, bool fromReview) {
	  // A negative attacker (none) is sent as 0 so the message keeps a single digit there.
	  if (checkedBy < 0)
		checkedBy = 0;
	  
	  AssertCCEvent("Piece" + pID.ToString(), "SetPlayerInCheck", (Convert.ToInt16(check).ToString() + checkedBy.ToString() + Convert.ToInt16(fromReview).ToString()));
	}
	
	public void viewShowRewindButton(bool show) {
	  // Disabled for demo mode
	  if (!inDemoMode) {
		if (show) {
		  AssertCCEvent("Delegate","ShowRewindButton", ("1" ));
		}
		else
		  AssertCCEvent("Delegate","ShowRewindButton", ("0" ));
	  }
	}
	
	public void viewShowForwardButton(bool show) {
	  // Disabled for demo mode
	  if (!inDemoMode) {
		if (show) {
		  AssertCCEvent("Delegate","ShowForwardButton", ("1" ));
		}
		else
		  AssertCCEvent("Delegate","ShowForwardButton", ("0" ));
	  }
	}

	public void viewSetPieceQuality(short quality) 
	{
	  AssertCCEvent("Delegate","SetPieceQuality", (quality.ToString() ) );
	}
	
	public void viewSetShowEnvEffects(bool show) 
	{
	  AssertCCEvent("Delegate","SetShowEnvEffects", (Convert.ToInt16(show).ToString() ) );
	}
	
	public void viewSetMusicVol(float vol)
	{
	  AssertCCEvent("Delegate","SetMusicVol", (vol.ToString() ) );
	}
	
	public void viewSetSFXVol(float vol)
	{
	  AssertCCEvent("Delegate","SetSFXVol", (vol.ToString() ) );
	}
	
	public void viewSendSavedGameDateTime(string dateTime, short gameNum, short curTurn, bool gio, short gameSlot)
	{
	  AssertCCEvent("GUI","SetGameSlotName", ((gameSlot.ToString("0")) + gameNum.ToString("00") + curTurn.ToString("000") + (Convert.ToInt16(gio).ToString("0")) + dateTime ));
	}
	
	public void viewSendOnlineValue(short oVal)
	{
	  AssertCCEvent("GUI","SetOnlineValue", (oVal.ToString() ));
	}

	public void viewShowColorPickerTable(bool show)
	{
	  AssertCCEvent("GUI","ShowColorPickerTable", (Convert.ToInt16(show).ToString() ) );
	}
	
	public void viewRequestColorPick(string configStr)
	{
	  AssertCCEvent("GUI","RequestColorPick", configStr );
	}
	
	public void viewWaitingForColorPick(string configStr)
	{
	  AssertCCEvent("GUI","WaitingForColorPick", configStr );
	}
	
	public void viewSendTimeoutPositionSelected(short thePos)
	{
	  AssertCCEvent("GUI","TimeoutPositionSelected", (thePos.ToString() ) );
	}
	
	public void viewSendLocalPlayerAuthenticated(string player)
	{
		AssertCCEvent("GUI","LocalPlayerAuthenticated", player);
	}
	
	public void viewUpdateBigScoreboard(string scoreStr)
	{
	  AssertCCEvent("Scoring","UpdateBigScoreboardPlayer", scoreStr);
	}
	
	public void viewShowVictory(string vicStr)
	{
	  AssertCCEvent("Delegate","PlayEndGame", vicStr);
	}
	
	
	/// <summary>
	/// Each view call that increments unityAnimating expects one completion call back. The counter
	/// never drops below 0, so extra completions cannot block input later.
	/// </summary>
	public void animationsComplete() {
	  unityAnimating--;
	  if (unityAnimating < 0)
		unityAnimating = 0;
	}
	
	public bool viewIsAnimating()
	{
	  if (unityAnimating == 0)
		return false;
	  else
		return true;
	}
	
	// Sent from either the online GT controller or the FB controller
	public void changeGameVars(string theGameVars)
	{
		Debug.Log("Received ChangeGameVars " + theGameVars);
		holdPlayers       = short.Parse(theGameVars.Substring(0,1));
		holdVariation     = short.Parse(theGameVars.Substring(1,1));
		holdP1Type        = (short)(short.Parse(theGameVars.Substring(2,1)) - 1);
		holdP2Type        = (short)(short.Parse(theGameVars.Substring(3,1)) - 1);
		holdP3Type        = (short)(short.Parse(theGameVars.Substring(4,1)) - 1);
		holdP4Type        = (short)(short.Parse(theGameVars.Substring(5,1)) - 1);
		holdOnline        = short.Parse(theGameVars.Substring(6,1));
		holdGameLengthVar = short.Parse(theGameVars.Substring(7,1));
		holdTurnLengthVar = short.Parse(theGameVars.Substring(8,1));
		holdStartingPos   = short.Parse(theGameVars.Substring(9,1));
		loadGameFromDisk  = false;

		
		if (gameState != 0)
		  resetGame = true;
		else { // This is the first time in - give all local variables sane defaults
		  	preInitGame();
		}
	}
}
