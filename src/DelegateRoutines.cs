/*
 * Receives string messages for a chess scene and turns them into game state, scenery, lighting,
 * audio and button panel changes. Most handlers parse their string and either set static Globals
 * fields or pass the call to the Globals component on globalObj. Timed sequences are started by a
 * handler that records Time.time and sets a flag, and Update then advances them each frame: the
 * soundtrack fade, the return to the main menu, the death knell and the end game. The death knell
 * ends by calling ChessController.Instance.animationsComplete, and the end game by showing the
 * tools panel and the big scoreboard.
 */
using UnityEngine;

public class DelegateRoutines : MonoBehaviour {

	public GameObject globalObj;

	public GameObject guiObject;

	public GameObject scoringObject;

	public Transform p1CaptureEffect;
	public Transform p2CaptureEffect;
	public Transform p3CaptureEffect;
	public Transform p4CaptureEffect;

	public Transform p1EndGameEffect;
	public Transform p2EndGameEffect;
	public Transform p3EndGameEffect;

	public AudioSource deathKnellAudio;

	public AudioSource endGameAudio;

	public AudioSource soundtrack;

	public Texture fireWorld;
	public Texture waterWorld;
	public Texture energyWorld;
	public Texture naturalWorld;

	public Transform skySphere;

	public GameObject energyBeam;
	public GameObject fireLight;
	public GameObject fire;
	public GameObject ocean;
	public GameObject grassTerrain;

	public UIBistateInteractivePanel toolsPanel;
	public UIBistateInteractivePanel rewindButtonPanel;
	public UIBistateInteractivePanel forwardButtonPanel;
	public UIBistateInteractivePanel undoButtonPanel;

	/// <summary>
	/// Static check flags, one per player; nothing in this class reads or changes them after
	/// initialization.
	/// </summary>
	public static bool p1InCheck = false;
	public static bool p2InCheck = false;
	public static bool p3InCheck = false;
	public static bool p4InCheck = false;

	private GameObject light1;

	private GameObject kingSpotLight;
	private Vector3 kingSpotPos;

	/// <summary>
	/// 0 when idle and 1 while the death knell sequence runs; DoDeathKnell sets 1 and Update resets
	/// it to 0 after 13 seconds.
	/// </summary>
	private int deathKnellState;
	private float deathKnellStartTime;
	private float deathKnellDeltaTime;
	/// <summary>
	/// Name of the checkmated king's GameObject, looked up once the sequence passes 9 seconds so it
	/// can be made attackable.
	/// </summary>
	private string deathKnellKingPiece;
	private int deathKnellCMPlayer;
	/// <summary>
	/// Limits SetAttackable to one call per sequence, since Update passes the 9-second mark on many
	/// frames.
	/// </summary>
	private bool deathKnellAttackInited;

	/// <summary>
	/// startEndGame covers the first 5 seconds of the end game and endGameStarted the later phase;
	/// both measure time from endGameSetup.
	/// </summary>
	private bool startEndGame;
	private bool endGameStarted;
	private bool endGameGUIUp;
	private float endGameSetup;
	private string gameWinnerStr;

	private bool soundtrackOn;

	/// <summary>
	/// Set by EndGame; Update fades the audio while it is true and sends the main menu request
	/// after one second.
	/// </summary>
	private bool gotoMainMenu;
	private float gotoMainMenuStart;

	/// <summary>
	/// Lights are found by scene name, so LightC and KingSpot must exist or Update fails when it
	/// uses them.
	/// </summary>
	void Start() {
		light1 = GameObject.Find("LightC");

		kingSpotLight = GameObject.Find("KingSpot");

		deathKnellState = 0;
		soundtrackOn = true;

		startEndGame = false;
		endGameStarted = false;
		endGameSetup = 0;

		gotoMainMenu = false;

		// our patterns all move X once on, once off
		// we want to set the X to different amounts depending on aspect ratio
		EZTransition tmpTransition;

		// Only the first animation of the first transition is changed; rewind gets a negative
		// offset and forward a positive one, so the two panels slide out in opposite directions.
		tmpTransition = rewindButtonPanel.Transitions.list[0];
		AnimParams tmpAnimParams = tmpTransition.animParams[0];
		tmpAnimParams.vec = new Vector3(-Globals.screenXOffset, 0.0f, 0.0f);

		tmpTransition = forwardButtonPanel.Transitions.list[0];
		tmpAnimParams = tmpTransition.animParams[0];
		tmpAnimParams.vec = new Vector3(Globals.screenXOffset, 0.0f, 0.0f);
	}

	void Update() {

		// we want our volume to "fade" in slowly
		if (soundtrackOn && soundtrack.volume < Globals.musicVol * 0.25f) {
			// Rises by 5% of musicVol per second until it reaches 25% of musicVol; at musicVol 1
			// that takes about 5 seconds from silence, and the last step may pass the cap
			// slightly.
			soundtrack.volume = soundtrack.volume + Time.deltaTime * Globals.musicVol * 0.05f;
		}
		if (!soundtrackOn && soundtrack.volume > 0.0f) {
			// Falls three times as fast, 15% of musicVol per second, so at musicVol 1 a level of
			// 0.25 is gone in about 1.7 seconds.
			soundtrack.volume = soundtrack.volume - Time.deltaTime * Globals.musicVol * 0.15f;
		}

		// when leaving the game, fade the soundtrack and sound for a second
		// and then send the message to return to the main menu
		if (gotoMainMenu) {
			// fade the sound and music
			soundtrack.volume = soundtrack.volume * 0.92f;
			// Scaling by 0.92 per frame makes the fade depend on frame rate: at 60 frames per
			// second, one second leaves about 0.7% of the starting volume.
			endGameAudio.volume = endGameAudio.volume * 0.92f;
			// The flag is cleared right after sending, so SendGotoMainMenu fires once per EndGame
			// call.
			if (Time.time - gotoMainMenuStart > 1.0) {
				SendGotoMainMenu();
				gotoMainMenu = false;
			}
		}

		if (deathKnellState == 1) {
			// the death knell sequence
			// 1) initial deathknell music from 0->9 seconds
			// 2) lights dim quickly from 0->3
			// lights come back on from 8->9
			// 3) attackable piece activated at time 9 seconds
			// 4) sequence ends at time 13
			deathKnellDeltaTime = Time.time - deathKnellStartTime;

			// first 2 seconds, fade the volume in
			if (deathKnellDeltaTime < 2) {
				// Linear ramp to 25% of musicVol over 2 seconds; at 1 second it is 12.5% of
				// musicVol, and after 2 seconds the volume stays where the last frame left it.
				deathKnellAudio.volume = Globals.musicVol * 0.25f * (deathKnellDeltaTime / 2);
			}

			if (deathKnellDeltaTime < 3) {
				// The main light dims from 1.0 to 0.3 while the spotlight brightens from 0 to 1;
				// at 1.5 seconds they are 0.65 and 0.5.
				light1.light.intensity = 1.0f - 0.7f * (deathKnellDeltaTime / 3);
				kingSpotLight.light.intensity = deathKnellDeltaTime / 3;
			}

			if (deathKnellDeltaTime > 8 && deathKnellDeltaTime < 9) {
				// Reverse ramp: at 8.5 seconds the main light is 0.65 and the spotlight 0.5,
				// heading for 1.0 and 0; between 3 and 8 seconds the values from the last dimming
				// frame stay in place.
				light1.light.intensity = 1.0f - 0.7f * (9 - deathKnellDeltaTime);
				kingSpotLight.light.intensity = 9 - deathKnellDeltaTime;
			}

			// Runs on every frame after 9 seconds, so the lights are pinned to their resting
			// values even if no frame fell inside the 8 to 9 window.
			if (deathKnellDeltaTime > 9) {
				kingSpotLight.light.intensity = 0.0f;
				light1.light.intensity = 1.0f;
				kingSpotLight.light.enabled = false;
				if (!deathKnellAttackInited) {
					// If no object has that name the step is still marked done and is not retried.
					GameObject kingPiece = GameObject.Find(deathKnellKingPiece);
					if (kingPiece != null) {
						PieceScript kingScript = kingPiece.GetComponent<PieceScript>();
						// deathKnellCMPlayer already holds the parsed player number plus one.
						kingScript.SetAttackable(deathKnellCMPlayer.ToString());
					}
					deathKnellAttackInited = true;
				}
			}

			// Restoring soundtrackOn lets the fade-in above bring the music back;
			// animationsComplete is sent only here, once the 13-second sequence is over.
			if (deathKnellDeltaTime > 13) {
				deathKnellState = 0;
				soundtrackOn = true;
				ChessController.Instance.animationsComplete();
			}
		}

		// the EndGame state sequence
		if (startEndGame) {
			// Measured from PlayEndGame: the main light dims to 0.4 over 2 seconds, the end game
			// music starts after 2 seconds, and after 5 seconds control passes to endGameStarted
			// and the winner effects spawn.
			float endGameDelta = Time.time - endGameSetup;
			if (endGameDelta < 2.0f) {
				light1.light.intensity = 1.0f - (0.6f * (endGameDelta / 2.0f));
			}
			// The isPlaying check keeps Play from restarting the clip on every frame.
			if (endGameDelta > 2.0f & !endGameAudio.isPlaying) {
				endGameAudio.volume = Globals.musicVol * 0.32f;
				endGameAudio.Play();
			}
			if (endGameDelta > 5.0f) {
				endGameStarted = true;
				startEndGame = false;
				EndGameEffect();
			}
		}
				
		if (endGameStarted) {
			float endGameDelta = Time.time - endGameSetup;
			// endGameGUIUp makes these calls happen once, 10 seconds after PlayEndGame and 5
			// seconds after the winner effects appear.
			if (endGameDelta > 10f & !endGameGUIUp) {
				guiObject.GetComponent<GUIScript>().ShowToolsPanel();
				scoringObject.GetComponent<ScoringScript>().ShowBigScoreboard();
				endGameGUIUp = true;
			}
		}

	}

	// a delegate to set Game Quality
	public void SetGameQuality(string qualStr) {
		// Any value other than "0", including null, selects Beautiful.
		if (qualStr == "0") {
			globalObj.GetComponent<Globals>().setQualityLevel("Fastest");
		} else {
			globalObj.GetComponent<Globals>().setQualityLevel("Beautiful");
		}
	}

	// a delegate for each message flavor for the cc event interface
	public void RecGameVars(string message) {
		Debug.Log("Received Game Variables " + message);
		// Expects at least six digit characters: player count, variation, then one position per
		// seat; a shorter string makes Substring throw. For example "412301" gives 4 players,
		// variation 1 and positions 2, 3, 0, 1.
		Globals.numPlayers = int.Parse(message.Substring(0, 1));
		Globals.gameVariation = int.Parse(message.Substring(1, 1));
		Globals.playerPos[0] = int.Parse(message.Substring(2, 1));
		Globals.playerPos[1] = int.Parse(message.Substring(3, 1));
		Globals.playerPos[2] = int.Parse(message.Substring(4, 1));
		Globals.playerPos[3] = int.Parse(message.Substring(5, 1));
        
		// also reset environmental effects for these game vars

		if(Globals.liteIsEnabled == 1){
            skySphere.renderer.material.mainTexture = fireWorld;
		    skySphere.transform.position = new Vector3(0.0f, -18.0f, 0.0f);
		    energyBeam.SetActive(false);
			fireLight.SetActive(true);
			fire.SetActive(true);
			ocean.SetActive(false);
			grassTerrain.SetActive(false);
		}else{

		// Otherwise playerPos[0] picks the scenery: 0 energy, 1 water, 2 natural, 3 fire; each
		// case sets the sky texture and height and turns on only its own scene object, and any
		// other value leaves the scenery unchanged.
		switch (Globals.playerPos[0]) {
		case 0:
			skySphere.renderer.material.mainTexture = energyWorld;
			skySphere.transform.position = new Vector3(0.0f, -13.0f, 0.0f);
			energyBeam.SetActive(true);
			fireLight.SetActive(false);
			fire.SetActive(false);
			ocean.SetActive(false);
			grassTerrain.SetActive(false);
			break;
		case 1:
			skySphere.renderer.material.mainTexture = waterWorld;
			skySphere.transform.position = new Vector3(0.0f, -2.0f, 0.0f);
			energyBeam.SetActive(false);
			fireLight.SetActive(false);
			fire.SetActive(false);
			ocean.SetActive(true);
			grassTerrain.SetActive(false);
			break;
		case 2:
			skySphere.renderer.material.mainTexture = naturalWorld;
			skySphere.transform.position = new Vector3(0.0f, -5.0f, 0.0f);
			energyBeam.SetActive(false);
			fireLight.SetActive(false);
			fire.SetActive(false);
			ocean.SetActive(false);
			grassTerrain.SetActive(true);
			break;
		case 3:
			skySphere.renderer.material.mainTexture = fireWorld;
			skySphere.transform.position = new Vector3(0.0f, -18.0f, 0.0f);
			energyBeam.SetActive(false);
			fireLight.SetActive(true);
			fire.SetActive(true);
			ocean.SetActive(false);
			grassTerrain.SetActive(false);
			break;
		}
		}
		// Called after the scenery switch so the emitters of the newly active scene follow the
		// envEffects setting.
		SetEnvEffects();
	}


	public void EnableBroadcast(string message) {
		Globals.broadcastMovesPlayer = int.Parse(message);
		Debug.Log ("Received enable broadcast player : " + Globals.broadcastMovesPlayer.ToString());
	}

	public void RotateToPlayer(string playerStr) {
		
		globalObj.GetComponent<Globals>().rotateToPlayer(int.Parse(playerStr));
	}

	public void EnablePiece(string piece) {
		globalObj.GetComponent<Globals>().GEnablePiece(piece, true);
	}

	public void ChangePieceTo(string pieceTypeStr) {
		globalObj.GetComponent<Globals>().ChangePieceTo(pieceTypeStr);
	}

	public void TargetPieces(string targetList) {
		globalObj.GetComponent<Globals>().TargetPieces(targetList);
	}

	public void SetupTarget(string message) {
		globalObj.GetComponent<Globals>().SetupTarget(message);	
	}

	public void RemoveAllTargets(string message) {
		globalObj.GetComponent<Globals>().RemoveAllTargets();
	}

	public void UntargetAllPieces(string message) {
		globalObj.GetComponent<Globals>().UntargetAllPieces();
	}

	public void AddGraveyardPiece(string message) {
		globalObj.GetComponent<Globals>().AddGraveyardPiece(message);
	}

	public void RemoveGraveyardPiece(string message) {
		globalObj.GetComponent<Globals>().RemoveGraveyardPiece(message);
	}


	/// <summary>
	/// Parses kingPosStr as two 2-digit board coordinates in characters 0 to 3, a 3-character piece
	/// suffix in characters 4 to 6 and the checkmated player from character 7 on. For example
	/// "03040121" gives x 3, y 4, object "Piece012" and deathKnellCMPlayer 2.
	/// </summary>
	public void DoDeathKnell(string kingPosStr) {
		deathKnellKingPiece = "Piece" + kingPosStr.Substring(4,3);
		deathKnellCMPlayer = int.Parse(kingPosStr.Substring(7)) + 1;
		
		Vector3 kingPos = Globals.xyToPosition(new Vector2(float.Parse(kingPosStr.Substring(0,2)), float.Parse(kingPosStr.Substring(2,2))));
		// The spotlight hangs 6 units above the king's board position.
		kingSpotLight.transform.position = new Vector3(kingPos.x, 6.0f, kingPos.z);
		deathKnellState = 1;
		deathKnellStartTime = Time.time;

		kingSpotLight.light.intensity = 0.0f;
		kingSpotLight.light.enabled = true;

		deathKnellAudio.volume = 0.0f;
		// Starting at volume 0 lets Update's 2-second ramp control the level, while soundtrackOn
		// false makes Update fade the soundtrack out meanwhile.
		deathKnellAudio.Play();
		soundtrackOn = false;

		deathKnellAttackInited = false;

		Debug.Log("Starting death knell for king at pos " + kingPosStr);
	}


	/// <summary>
	/// Only records the start time and winner string; Update runs the sequence from here.
	/// </summary>
	public void PlayEndGame(string winnerStr) {
		soundtrackOn = false;
		startEndGame = true;
		endGameGUIUp = false;
		endGameSetup = Time.time;
		gameWinnerStr = winnerStr;
	}

	/// <summary>
	/// Spawns 24 effects around a ring of radius about 7.55, one every 15 degrees, cycling through
	/// the winner digits so several winners share the ring. With "02" even slots get the player 0
	/// effect and odd slots the player 2 effect; a digit outside 0 to 3 spawns nothing in its slot,
	/// and an empty string makes Substring throw.
	/// </summary>
	public void EndGameEffect() {

		// we need to check gameWinnerStr which is a string of player nums indicating winning 
		// player, perhaps more than 1
		int winnerIndex = 0;
		int winner;
		for (int i = 0; i < 24; i++) {
			winner = int.Parse(gameWinnerStr.Substring(winnerIndex,1));
			switch (winner) {
			case 0:
				Vector3 effectPos = new Vector3(7.55f * Mathf.Cos(i * 6.28f / 24), 2.0f, 7.55f * Mathf.Sin(i * 6.28f / 24));
				Transform effect = Instantiate(p1EndGameEffect, effectPos, Quaternion.identity) as Transform;

				break;
			case 1:
				effectPos = new Vector3(7.55f * Mathf.Cos(i * 6.28f / 24), 2.25f, 7.55f * Mathf.Sin(i * 6.28f / 24));
				// Turns each player 1 effect to follow the ring: slot 0 gets 90 degrees and slot 6
				// gets 0, and a negative result gets 360 added, so slot 12 gets 270.
				float yAngle = 90.0f - (i / 24.0f) * 360.0f;
				if (yAngle > 360.0f) { yAngle -= 360.0f; }
				if (yAngle < 0.0f) { yAngle += 360.0f; }
				effect = Instantiate(p2EndGameEffect, effectPos, Quaternion.identity) as Transform;
				effect.eulerAngles = new Vector3(0.0f, yAngle, 0.0f);
				break;
			case 2:
				effectPos = new Vector3(7.55f * Mathf.Cos(i * 6.28f / 24), 2.5f, 7.55f * Mathf.Sin(i * 6.28f / 24));
				effect = Instantiate(p3EndGameEffect, effectPos, Quaternion.identity) as Transform;
				break;
			case 3:
				// This ring sits at radius 7.6 and height 0 and uses p4CaptureEffect, while the
				// other cases use end game prefabs at heights 2.0 to 2.5.
				effectPos = new Vector3(7.6f * Mathf.Cos(i * 6.28f / 24), 0.0f, 7.6f * Mathf.Sin(i * 6.28f / 24));
				effect = Instantiate(p4CaptureEffect, effectPos, Quaternion.identity) as Transform;
				break;
			}
			winnerIndex++;
			// Wrapping lets a winner string shorter than 24 repeat around the ring.
			if (winnerIndex >= gameWinnerStr.Length) {
				winnerIndex = 0;
			}
		}
	}

	void kingInCheckChangeForPlayer(int player) {
	}

	// the following states allow us to control the future and history tools panel
	public void ShowRewindButton(string show) {
		// Only "1" brings the panel in; any other value dismisses it, and the forward and undo
		// handlers follow the same rule.
		if (show == "1") {
			rewindButtonPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
		} else {
			rewindButtonPanel.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
		}
	}
	
	public void ShowForwardButton(string show) {
        if (show == "1") {
			forwardButtonPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
		} else {
			forwardButtonPanel.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
		}
	}

	public void ShowUndoButton(string show) {
        if (show == "1") {
			undoButtonPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
		} else {
			undoButtonPanel.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
		}
	}

	// ask globals to make sure our meshes are the correct choice for the current piece quality
	public void ChangeAllPiecesMeshQuality() {
		globalObj.GetComponent<Globals>().ChangeAllPiecesMeshQuality();
	}

	/// <summary>
	/// Update fades the audio for one second and then calls SendGotoMainMenu; the scene change
	/// itself happens in GoToMainMenu.
	/// </summary>
	public void EndGame() {
		// dismiss the toolsPanel here
		toolsPanel.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);

		gotoMainMenu = true;
		gotoMainMenuStart = Time.time;
	} 	

	public void SendGotoMainMenu() {
		ChessController.Instance.setEndGame();
	}
 
	public void GoToMainMenu(string message) {
		// The scene is loaded by the name GameSetup, so a scene of that name must be in the build.
		Application.LoadLevel("GameSetup");
	}

	// after quality level has changes with our envEffects
	// just call this to have correct base effects
	public void SetEnvEffects() {

		// In lite mode only the fire emitters are switched; otherwise playerPos[0] picks the
		// energy beam (0) or fire (3), and the water and natural cases switch nothing. envEffects
		// 0 stops emission and any other value starts it.
		if(Globals.liteIsEnabled == 1){
			foreach (ParticleEmitter b in fire.GetComponentsInChildren<ParticleEmitter>()) {
				if (Globals.envEffects == 0) {
					b.emit = false;
				} else {
					b.emit = true;
				}
			}	
		}else{


		switch (Globals.playerPos[0])
        {
		case 0:
			foreach (ParticleEmitter pEmitter in energyBeam.GetComponentsInChildren<ParticleEmitter>()) {
				if (Globals.envEffects == 0) {
					pEmitter.emit = false;
				} else {
					pEmitter.emit = true;
				}
			}
			break;
		case 1:
			break;
		case 2:
			break;
		case 3:
			foreach (ParticleEmitter pEmitter in fire.GetComponentsInChildren<ParticleEmitter>()) {
				if (Globals.envEffects == 0) {
					pEmitter.emit = false;
				} else {
					pEmitter.emit = true;
				}
			}	
			break;
		}
		}
	
	}

	// our option settings callbacks
	public void SetPieceQuality(string qString) {
		// The new quality is stored before ChangeAllPiecesMeshQuality runs, so that call sees it.
		Globals.pieceQuality = int.Parse(qString);
		globalObj.GetComponent<Globals>().ChangeAllPiecesMeshQuality();
    }

	public void SetShowEnvEffects(string eString) {
		Globals.envEffects = int.Parse(eString);
		SetEnvEffects();
    }

	public void SetMusicVol(string vString) {
		Globals.musicVol = float.Parse(vString);
		// Applies the new level at once to whichever track is current, with the same 0.32 and 0.25
		// scales the fades use; at musicVol 0.8 the soundtrack becomes 0.2.
		if (startEndGame || endGameStarted) {
			endGameAudio.volume = 0.32f * Globals.musicVol;
		} else  {
			soundtrack.volume = 0.25f * Globals.musicVol;
		}
    }

	public void SetSFXVol(string vString) {
		// Only stored in Globals; nothing in this class reads it.
		Globals.sfxVol = float.Parse(vString);
    }
	
}
