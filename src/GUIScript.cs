/*
 * Drives the in-game menus: a seat and color picker shown before play, a tools panel with five
 * pages (main, hidden player-controller page, preferences, load/save, move broadcasting), and
 * move-history buttons. Incoming messages arrive as fixed-width digit strings through the public
 * methods, which parse them by position. User presses are forwarded to ChessController.Instance,
 * UViewController, LaunchXCode or a DelegateRoutines component found by name. lastTableConfig
 * keeps the last seat occupancy so that picker toggles the user flips can be set back, and the
 * static saveTurn fields let the Save handlers tell an empty slot from one that needs overwrite
 * confirmation.
 */
using UnityEngine;

public class GUIScript : MonoBehaviour 
{
	public UIBistateInteractivePanel colorPickerPanel;
	public UIStateToggleBtn pickP1;
	public UIStateToggleBtn pickP2;
	public UIStateToggleBtn pickP3;
	public UIStateToggleBtn pickP4;
	public SpriteText colorPickerInfo;
	public SpriteText colorPickerPick;
	
	public UIBistateInteractivePanel toolsPanel;
	public UIBistateInteractivePanel page0;
	public UIBistateInteractivePanel page1;
	public UIBistateInteractivePanel page2;
	public UIBistateInteractivePanel page3;
	public UIBistateInteractivePanel page4;
	
	public SpriteText winnerText;
	
	public UIButton p1CB;
	public UIButton p2CB;
	public UIButton p3CB;
	public UIButton p4CB;
	public UIButton moveButton;
	
	public UIButton rendQualB;
	public UIButton envEffectsB;
	public UISlider musicVolSlider;
	public UISlider sfxVolSlider;
	
	private bool toolsPanelOpen;
	private bool prefsPanelOpen;
	
	private bool colorPickerEnterable;
	/// <summary>
	/// -1 means no seat chosen yet; 0 to 3 index pickP1 to pickP4. Start resets it, and
	/// SelectPosition or TimeoutPositionSelected sets it.
	/// </summary>
	private int myPickedPosition = -1;
	/// <summary>
	/// One occupancy digit per seat from the last table string; 0 means free. SelectPosition uses
	/// it both to allow a pick and to restore toggles.
	/// </summary>
	private int [] lastTableConfig = new int[4];
	
	/// <summary>
	/// Indexes into controllers. The IncP*Controller handlers cycle each of these 0 to 3 and wrap
	/// back to 0.
	/// </summary>
	public static int p1Type = 0;
	public static int p2Type = 0;
	public static int p3Type = 0;
	public static int p4Type = 0;
	public static int moveType = 0;
	
	public static string [] controllers = { "Human", "Easy", "Normal", "Hard" };
	
	public static string p1TypeStr = "Human";
	public static string p2TypeStr = "Human";
	public static string p3TypeStr = "Human";
	public static string p4TypeStr = "Human";

	/// <summary>
	/// Indexed by the two-digit map mask from a save-slot string. The low four bits also mark which
	/// players take part, so 13 (binary 1101) means players 1, 3 and 4 and names "The Castle by the
	/// Sea". Entries that Start does not fill stay null.
	/// </summary>
	private string [] gameNames = new string [16*4];
	
	/// <summary>
	/// Progress through the hidden button sequence handled by ControllerPress1 and
	/// ControllerPress2.
	/// </summary>
	private int cUnlockLevel;
	
	/// <summary>
	/// Slot waiting for the Overwrite button after a save attempt on an occupied slot.
	/// </summary>
	private static int lastTrySavePos;
	/// <summary>
	/// Last turn number reported per slot by SetGameSlotName. 0, the default, is treated as an
	/// empty slot and saved without confirmation. These are static, so they outlive this component.
	/// </summary>
	private static int saveTurn0;
	private static int saveTurn1;
	private static int saveTurn2;
	private static int saveTurn3;
	private static int saveTurn4;
	
	void Start ()
	{
		toolsPanelOpen = false;
		prefsPanelOpen = false;
		myPickedPosition = -1;
		moveType = 0;
		cUnlockLevel = 0;	// 1,2,3
		// Index 0 is an empty mask, which is no players.
		gameNames[0+0*16] = "Empty Slot";
		gameNames[3+0*16] = "Dark Sea, Dark Skies";
		gameNames[5+0*16] = "Natural Enemies";
		gameNames[6+0*16] = "With Friends Like These";
		gameNames[7+0*16] = "The Fortress of Flame";
		gameNames[9+0*16] = "Consuming Evil";
		gameNames[10+0*16] = "The Blood Of Nobles";
		gameNames[11+0*16] = "Treetop Castle";
		gameNames[12+0*16] = "Forest and Fire";
		gameNames[13+0*16] = "The Castle by the Sea";
		gameNames[14+0*16] = "The Keep of the Underland";
		gameNames[15+0*16] = "Lords of War";
		gameNames[15+1*16] = "Enemies United";
		gameNames[15+2*16] = "Unnatural Allies";
		gameNames[15+3*16] = "Comrades in Arms";
		
		// Both branches look up a scene object named "SaveGameButton" with a UIButton. If either
		// is missing, the lookup chain fails here.
		if(Globals.liteIsEnabled == 1)
		{	// disable saving game for the lite version
			GameObject SaveGameButton;
			SaveGameButton = GameObject.Find("SaveGameButton");
			UIButton myUIButton;
			myUIButton = SaveGameButton.GetComponent<UIButton>();
			myUIButton.controlIsEnabled = false;
		}
		else
		{
			GameObject SaveGameButton;
			SaveGameButton = GameObject.Find("SaveGameButton");
			UIButton myUIButton;
			myUIButton = SaveGameButton.GetComponent<UIButton>();
			myUIButton.controlIsEnabled = true;
		}
		
		// Runs last, so the names and the save button state are ready before the game view starts.
		ChessController.Instance.viewStartGame();
	}
	
	/// <summary>
	/// "1" brings the picker in; any other string dismisses it.
	/// </summary>
	public void ShowColorPickerTable(string showStr)
	{	// state 1 is fixed to center
		if(showStr == "1")
		{
			colorPickerPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
		}
		else
		{
			colorPickerPanel.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
		}
	}
	
	/// <summary>
	/// Layout: chars 0-1 are seconds left, chars 2-5 one occupancy digit per seat, char 6 a local
	/// flag. For example, "3010010" gives 30 s, seats 0 and 3 taken, not local, so the text reads
	/// "Your turn. You have 30s".
	/// </summary>
	public void RequestColorPick(string tableStr)
	{	// timer,turn,ocuppied,is local
		
		int timeInSeconds = int.Parse(tableStr.Substring(0,2));
		// Once a seat is picked, the toggles are not refreshed, so the player's own highlighted
		// seat is not cleared.
		if(myPickedPosition == -1)
		{
			lastTableConfig[0] = int.Parse(tableStr.Substring(2,1));
			lastTableConfig[1] = int.Parse(tableStr.Substring(3,1));
			lastTableConfig[2] = int.Parse(tableStr.Substring(4,1));
			lastTableConfig[3] = int.Parse(tableStr.Substring(5,1));
			pickP1.SetToggleState(lastTableConfig[0]);
			pickP2.SetToggleState(lastTableConfig[1]);
			pickP3.SetToggleState(lastTableConfig[2]);
			pickP4.SetToggleState(lastTableConfig[3]);
		}
		int isLocal = int.Parse(tableStr.Substring(6,1));
		if(isLocal == 1)
		{
			colorPickerInfo.Text = "Starting new game. Pick your color.";
		}
		else
		{
			colorPickerInfo.Text = "Your turn. You have " + timeInSeconds.ToString() + "s";
		}
		// Opens the window in which SelectPosition accepts a toggle change.
		colorPickerEnterable = true;
	}
	
	/// <summary>
	/// Same layout as RequestColorPick, but char 6 here is a time-expired flag.
	/// </summary>
	public void WaitingForColorPick(string tableStr)
	{	// timer unused,turn unused,ocuppied,is local unused
		lastTableConfig[0] = int.Parse(tableStr.Substring(2,1));
		lastTableConfig[1] = int.Parse(tableStr.Substring(3,1));
		lastTableConfig[2] = int.Parse(tableStr.Substring(4,1));
		lastTableConfig[3] = int.Parse(tableStr.Substring(5,1));
		pickP1.SetToggleState(lastTableConfig[0]);
		pickP2.SetToggleState(lastTableConfig[1]);
		pickP3.SetToggleState(lastTableConfig[2]);
		pickP4.SetToggleState(lastTableConfig[3]);
		int timeExpired = int.Parse(tableStr.Substring(6,1));
		// The table state has just overwritten every toggle, so the player's own seat is turned
		// back on.
		switch(myPickedPosition)
		{
		case 0:
			pickP1.SetToggleState(1);
			break;
		case 1:
			pickP2.SetToggleState(1);
			break;
		case 2:
			pickP3.SetToggleState(1);
			break;
		case 3:
			pickP4.SetToggleState(1);
			break;
		}
		colorPickerEnterable = false;
		// With 0/1 digits, a sum of 4 means every seat is filled. For example, "0011111" shows
		// "Starting game...".
		if(lastTableConfig[0]+lastTableConfig[1]+lastTableConfig[2]+lastTableConfig[3] == 4 || timeExpired == 1)
		{
			colorPickerInfo.Text = "Starting game...";
		}
		else
		{
			colorPickerInfo.Text = "Please wait. Another player is choosing their color.";
		}
	}
	
	/// <summary>
	/// Runs when a picker toggle changes. While picking is allowed and no seat is held, each toggle
	/// now on over a free seat becomes the pick and is reported to the controller. Any other toggle
	/// is reset to the table state.
	/// </summary>
	public void SelectPosition()
	{
		if(colorPickerEnterable == true)
		{
			if(myPickedPosition == -1)
			{	// if user has not yet picked a position
				if((pickP1.StateNum == 1)&&(lastTableConfig[0] == 0))
				{	// if unoccupied
					myPickedPosition = 0;
					ChessController.Instance.positionPicked(0);
				}
				else
				{	// In case the UI decides to change state on me, change it back.
					pickP1.SetToggleState(lastTableConfig[0]);
				}
				
				if((pickP2.StateNum == 1)&&(lastTableConfig[1] == 0))
				{	// if unoccupied
					myPickedPosition = 1;
					ChessController.Instance.positionPicked(1);
				}
				else
				{	// In case the UI decides to change state on me, change it back.
					pickP2.SetToggleState(lastTableConfig[1]);
				}
				
				if((pickP3.StateNum == 1)&&(lastTableConfig[2] == 0))
				{	// if unoccupied
					myPickedPosition = 2;
					ChessController.Instance.positionPicked(2);
				}
				else
				{	// In case the UI decides to change state on me, change it back.
					pickP3.SetToggleState(lastTableConfig[2]);
				}
				
				if((pickP4.StateNum == 1)&&(lastTableConfig[3] == 0))
				{	// if unoccupied
					myPickedPosition = 3;
					ChessController.Instance.positionPicked(3);
				}
				else
				{	// In case the UI decides to change state on me, change it back.
					pickP4.SetToggleState(lastTableConfig[3]);
				}
			}
		}
		else
		{	// In case the UI decides to change state on me, change it back.
			pickP1.SetToggleState(lastTableConfig[0]);
			pickP2.SetToggleState(lastTableConfig[1]);
			pickP3.SetToggleState(lastTableConfig[2]);
			pickP4.SetToggleState(lastTableConfig[3]);
		}
		
		// Seat index to color label: 0 purple, 1 blue, 2 green, 3 red, the same order as the
		// player colors in the controller button labels.
		switch(myPickedPosition)
		{
		case 0:
			colorPickerPick.Text = "Purple picked";
			break;
		case 1:
			colorPickerPick.Text = "Blue picked";
			break;
		case 2:
			colorPickerPick.Text = "Green picked";
			break;
		case 3:
			colorPickerPick.Text = "Red picked";
			break;
		}
	}
	
	/// <summary>
	/// Seat assigned for this player when picking timed out. myPos must parse as an integer, and
	/// values outside 0-3 store the index but change no label or toggle.
	/// </summary>
	public void TimeoutPositionSelected(string myPos)
	{
		myPickedPosition = int.Parse(myPos);
		switch(myPickedPosition)
		{
		case 0:
			colorPickerPick.Text = "Purple picked";
			pickP1.SetToggleState(1);
			break;
		case 1:
			colorPickerPick.Text = "Blue picked";
			pickP2.SetToggleState(1);
			break;
		case 2:
			colorPickerPick.Text = "Green picked";
			pickP3.SetToggleState(1);
			break;
		case 3:
			colorPickerPick.Text = "Red picked";
			pickP4.SetToggleState(1);
			break;
		}
	}
	
	/// <summary>
	/// Both move confirmation handlers pass the broadcasting player number to the controller.
	/// </summary>
	private void CancelButton()
	{
		ChessController.Instance.recCancelMoveFromUI(Globals.broadcastMovesPlayer);
	}
	
	private void ConfirmButton()
	{
		ChessController.Instance.recConfirmMoveFromUI(Globals.broadcastMovesPlayer);
	}

	/// <summary>
	/// Opening always goes through ShowPage0, so the panel reopens on the main page.
	/// </summary>
	private void ToggleToolsPanel ()
	{
		if( toolsPanelOpen )
		{
			toolsPanel.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
		}
		else
		{
			ShowPage0();
			toolsPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
		}
		
		toolsPanelOpen = !toolsPanelOpen;
	}
	
	/// <summary>
	/// Does not start the panel transition itself; ShowPage0 restarts the panel's bring-in
	/// transition.
	/// </summary>
	public void ShowToolsPanel()
	{
		if( !toolsPanelOpen )
		{
			toolsPanelOpen = true;
			ShowPage0();
		}
	}
	
	/// <summary>
	/// The hidden sequence is 1, 1, 2, 1 while the tools panel is open. Traced: level 0 goes to 1,
	/// then 2, press 2 goes to 3, and press 1 at level 3 opens page 1. A press 1 at level 2 resets
	/// to 0.
	/// </summary>
	private void ControllerPress1()
	{
		if( toolsPanelOpen )
		{
			if(cUnlockLevel == 0)
			{	// Clear on any other key
				cUnlockLevel = 1;
			}
			else if(cUnlockLevel == 1)
			{
				cUnlockLevel = 2;
			}
			else if(cUnlockLevel == 3)
			{	// 3 yields a special - sort of like the old Konami code, but more useful and fun.
				// Without a local player the level stays at 3, so the next press 1 tries again.
				if(Globals.broadcastMovesPlayer == 0)
				{	// In order to show the menu, there MUST be a local player
					ShowPage0();	// must show page 0 first to render all buttons
					cUnlockLevel = 0;
					ShowPage1();	// show the secret page
				}
			}
			else
			{
				cUnlockLevel = 0;
			}
		}
	}
	
	private void ControllerPress2()
	{
		if( toolsPanelOpen )
		{
			if(cUnlockLevel == 2)
			{
				cUnlockLevel = 3;
			}
			else
			{	// Clear on any other key
				cUnlockLevel = 0;
			}
		}
	}
	
	/// <summary>
	/// Sets the target position of the panel's first transition (y 221), then dismisses and brings
	/// the panel back in so the new position and depth take effect. It shows page 0 and hides the
	/// rest. Clearing prefsPanelOpen makes the volume slider handlers ignore changes.
	/// </summary>
	private void ShowPage0()
	{
		EZTransition tX = toolsPanel.Transitions.list[0];
		AnimParams aX = tX.animParams[0];
		aX.vec = new Vector3(200.0f, 221.0f, 505.0f);
		toolsPanel.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
		toolsPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);	// To change depth
		page0.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
		page1.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
		page2.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
		page3.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
		page4.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
		prefsPanelOpen = false;
	}
	
	/// <summary>
	/// Same y of 221 as page 0, and only reachable with a local player. Only page 0 is dismissed,
	/// which is why ControllerPress1 calls ShowPage0 first.
	/// </summary>
	private void ShowPage1()
	{	// Secret player options
		if(Globals.broadcastMovesPlayer == 0)
		{	// In order to show the menu, there MUST be a local player
			// move page 0 to a new depth
			EZTransition tX = toolsPanel.Transitions.list[0];
			AnimParams aX = tX.animParams[0];
			aX.vec = new Vector3(200.0f, 221.0f, 505.0f);
			toolsPanel.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
			toolsPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
			// Hide page zero and show page 1
			page0.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
			page1.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
			prefsPanelOpen = false;
		}
	}
	
	/// <summary>
	/// Labels and sliders are filled from Globals before prefsPanelOpen becomes true. Setting the
	/// slider values at that point therefore does not write back or save through SetMusicVol or
	/// SetSFXVol. This page uses y 216 rather than 221.
	/// </summary>
	private void ShowPage2()
	{
		switch(Globals.pieceQuality)
		{
		case 0:
			rendQualB.Text = "Piece Quality [#FF0000]Low";
			break;
		case 1:
			rendQualB.Text = "Piece Quality [#E08000]Med";
			break;
		case 2:
			rendQualB.Text = "Piece Quality [#00FF00]High";
			break;
		case 3:
			rendQualB.Text = "Piece Quality [#9020FF]Ultra";
			break;
		}
		
		if(Globals.envEffects == 0)
		{
			envEffectsB.Text = "Environment Effects [#FF0000]Off";
		}
		else
		{
			envEffectsB.Text = "Environment Effects [#00FF00]On";
		}
		
		musicVolSlider.Value = Globals.musicVol;	// 0 to 200
		sfxVolSlider.Value = Globals.sfxVol;	// 0 to 200
		
		EZTransition tX = toolsPanel.Transitions.list[0];
		AnimParams aX = tX.animParams[0];
		aX.vec = new Vector3(200.0f, 216.0f, 505.0f);
		toolsPanel.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
		toolsPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);	// To change depth
		page0.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
		page2.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
		prefsPanelOpen = true;
	}
	
	/// <summary>
	/// Overwrite starts disabled and is enabled only by a Save press on an occupied slot.
	/// getSaveGameNames asks LaunchXCode for slot data, which SetGameSlotName parses.
	/// </summary>
	private void ShowPage3()
	{	// Load Menu
		GameObject.Find("Overwrite").GetComponent<UIButton>().controlIsEnabled = false;
		
		LaunchXCode.getSaveGameNames();

		EZTransition tX = toolsPanel.Transitions.list[0];
		AnimParams aX = tX.animParams[0];
		aX.vec = new Vector3(200.0f, 216.0f, 505.0f);
		toolsPanel.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
		toolsPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
		page0.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
		page3.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
		
		prefsPanelOpen = false;
	}
	
	private void ShowPage4()
	{	// braodcast moves
		EZTransition tX = toolsPanel.Transitions.list[0];
		AnimParams aX = tX.animParams[0];
		aX.vec = new Vector3(200.0f, 221.0f, 505.0f);
		toolsPanel.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
		toolsPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
		page0.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
		page4.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
		prefsPanelOpen = false;
	}
	
	/// <summary>
	/// Cycles the controller type and sends the seat digit followed by the type digit. For example,
	/// seat 0 moving from Human to Easy sends "01". The other three handlers follow the same
	/// pattern with seats 1 to 3.
	/// </summary>
	private void IncP1Controller()
	{
		p1Type++;
		if(p1Type > 3)
		{
			p1Type = 0;
		}
		p1TypeStr = controllers[p1Type];
		p1CB.Text = "[#AA00FF]Player 1 [#FFFFFF]" + p1TypeStr;
		ChessController.Instance.changePlayerController("0"+p1Type.ToString());
	}
	
	private void IncP2Controller()
	{
		p2Type++;
		if(p2Type > 3)
		{
			p2Type = 0;
		}
		p2TypeStr = controllers[p2Type];
		p2CB.Text = "[#2222FF]Player 2 [#FFFFFF]" + p2TypeStr;
		ChessController.Instance.changePlayerController("1"+p2Type.ToString());
	}
	
	private void IncP3Controller()
	{
		p3Type++;
		if(p3Type > 3)
		{
			p3Type = 0;
		}
		p3TypeStr = controllers[p3Type];
		p3CB.Text = "[#33FF33]Player 3 [#FFFFFF]" + p3TypeStr;
		ChessController.Instance.changePlayerController("2"+p3Type.ToString());
	}
	
	private void IncP4Controller()
	{
		p4Type++;
		if(p4Type > 3)
		{
			p4Type = 0;
		}
		p4TypeStr = controllers[p4Type];
		p4CB.Text = "[#FF0000]Player 4 [#FFFFFF]" + p4TypeStr;
		ChessController.Instance.changePlayerController("3"+p4Type.ToString());
	}
	
	/// <summary>
	/// 0 is fixed movement and 1 is free. The new value is passed to UViewController.
	/// </summary>
	private void SetMovement()
	{
		if(moveType == 0)
		{
			moveType = 1;	// Free
			moveButton.Text = "Free";
		}
		else
		{
			moveType = 0;	// Fixed
			moveButton.Text = "Fixed";
		}
		UViewController.sendMovementType(moveType);
	}
	
	/// <summary>
	/// Cycles 0 to 3, or only 0 to 1 when Globals.oldHardware is set. For example, on old hardware
	/// Med (1) goes to 2, which resets to Low (0). Prefs are saved before the piece meshes are
	/// rebuilt.
	/// </summary>
	private void TogglePieceQuality()
	{
		Globals.pieceQuality++;
		if((Globals.pieceQuality > 3)||(Globals.oldHardware && Globals.pieceQuality > 1))
		{	// reset to low quality if over hight quality preference or no hd models
			Globals.pieceQuality = 0;
		}
		switch(Globals.pieceQuality)
		{
		case 0:
			rendQualB.Text = "Piece Quality [#FF0000]Low";
			break;
		case 1:
			rendQualB.Text = "Piece Quality [#E08000]Med";
			break;
		case 2:
			rendQualB.Text = "Piece Quality [#00FF00]High";
			break;
		case 3:
			rendQualB.Text = "Piece Quality [#9020FF]Ultra";
			break;
		}
		ChessController.Instance.savePrefs();
		GameObject.Find("Delegate").GetComponent<DelegateRoutines>().ChangeAllPiecesMeshQuality();
	}
	
	private void ToggleEnvEffects()
	{
		if(Globals.envEffects == 1)
		{
			Globals.envEffects = 0;
			envEffectsB.Text = "Environment Effects [#FF0000]Off";
		}
		else
		{
			Globals.envEffects = 1;
			envEffectsB.Text = "Environment Effects [#00FF00]On";
		}
		ChessController.Instance.savePrefs();
		GameObject.Find("Delegate").GetComponent<DelegateRoutines>().SetEnvEffects();
	}
	
	/// <summary>
	/// The guard matters because ShowPage2 assigns the slider value while the panel is opening.
	/// </summary>
	private void SetMusicVol()
	{	// Check to make sure this isn't called when the panel is becoming open.
		if(prefsPanelOpen == true)
		{
			Globals.musicVol = musicVolSlider.Value;
			GameObject.Find("Delegate").GetComponent<DelegateRoutines>().SetMusicVol(musicVolSlider.Value.ToString());
			ChessController.Instance.savePrefs();
		}
	}
	
	private void SetSFXVol()
	{	// Check to make sure this isn't called when the panel is becoming open.
		if(prefsPanelOpen == true)
		{
			Globals.sfxVol = sfxVolSlider.Value;
			ChessController.Instance.savePrefs();
		}
	}
	
	/// <summary>
	/// A nonzero saved turn marks the slot as used. Instead of saving, the handler remembers the
	/// slot and enables Overwrite, and OverwriteSave finishes the job. Save1 to Save4 do the same
	/// for their slots.
	/// </summary>
	private void Save0()
	{
		if(saveTurn0 == 0)
		{
			SendSaveGameInSlot(0);
		}
		else
		{
			lastTrySavePos = 0;
			GameObject.Find("Overwrite").GetComponent<UIButton>().controlIsEnabled = true;
		}
	}
	
	private void Save1()
	{
		if(saveTurn1 == 0)
		{
			SendSaveGameInSlot(1);
		}
		else
		{
			lastTrySavePos = 1;
			GameObject.Find("Overwrite").GetComponent<UIButton>().controlIsEnabled = true;
		}
	}
	
	private void Save2()
	{
		if(saveTurn2 == 0)
		{
			SendSaveGameInSlot(2);
		}
		else
		{
			lastTrySavePos = 2;
			GameObject.Find("Overwrite").GetComponent<UIButton>().controlIsEnabled = true;
		}
	}
	
	private void Save3()
	{
		if(saveTurn3 == 0)
		{
			SendSaveGameInSlot(3);
		}
		else
		{
			lastTrySavePos = 3;
			GameObject.Find("Overwrite").GetComponent<UIButton>().controlIsEnabled = true;
		}
	}
	
	private void Save4()
	{
		if(saveTurn4 == 0)
		{
			SendSaveGameInSlot(4);
		}
		else
		{
			lastTrySavePos = 4;
			GameObject.Find("Overwrite").GetComponent<UIButton>().controlIsEnabled = true;
		}
	}
	
	private void OverwriteSave()
	{
		GameObject.Find("Overwrite").GetComponent<UIButton>().controlIsEnabled = false;
		SendSaveGameInSlot(lastTrySavePos);
	}
	
	/// <summary>
	/// Turns off Overwrite after any save, so it cannot be used again without a new occupied-slot
	/// press. It then requests the names again so the saveTurn fields refresh.
	/// </summary>
	private void SendSaveGameInSlot(int gameSlot)
	{
		GameObject.Find("Overwrite").GetComponent<UIButton>().controlIsEnabled = false;
		
		LaunchXCode.saveGameInSlot(gameSlot);
		LaunchXCode.getSaveGameNames();
	}
	
	/// <summary>
	/// For example, "1130420Ace" gives slot 1, mask 13, turn 42, not over, nickname "Ace". The mask
	/// picks the game name and shows the icons for players 1, 3 and 4.
	/// </summary>
	public void SetGameSlotName(string slotName)	// 0-4 | 00-99 | turn: 000-999 | gameIsOver: 0,1 | Nick name(max 99)
	{
		int slotNum = int.Parse(slotName.Substring(0,1));
		int mapMask = int.Parse(slotName.Substring(1, 2));
		int turnNum = int.Parse(slotName.Substring(3, 3));
		int gameOverNum = int.Parse(slotName.Substring(6, 1));
		string nickname = slotName.Substring(7);
		// Each label is looked up by path under the LoadSlotN object, so the slot digit must match
		// an existing scene object.
		GameObject LoadDateTime = GameObject.Find("LoadSlot"+slotNum.ToString()+"/LoadDateTime");
		GameObject LoadName = GameObject.Find("LoadSlot"+slotNum.ToString()+"/LoadName");
		GameObject LoadLastTurn = GameObject.Find("LoadSlot"+slotNum.ToString()+"/LoadLastTurn");
		GameObject LoadGameIsOver = GameObject.Find("LoadSlot"+slotNum.ToString()+"/LoadGameIsOver");
		
		GameObject LoadPlayer1 = GameObject.Find("LoadSlot"+slotNum.ToString()+"/LoadPlayer1");
		GameObject LoadPlayer2 = GameObject.Find("LoadSlot"+slotNum.ToString()+"/LoadPlayer2");
		GameObject LoadPlayer3 = GameObject.Find("LoadSlot"+slotNum.ToString()+"/LoadPlayer3");
		GameObject LoadPlayer4 = GameObject.Find("LoadSlot"+slotNum.ToString()+"/LoadPlayer4");
		
		
		// The trailing free text is shown in the LoadDateTime label.
		LoadDateTime.GetComponent<SpriteText>().Text = nickname;
		LoadName.GetComponent<SpriteText>().Text = gameNames[mapMask];
		LoadLastTurn.GetComponent<SpriteText>().Text = turnNum.ToString();
		if(gameOverNum == 1)
		{
			LoadGameIsOver.GetComponent<SpriteText>().Text = "X";
		}
		else
		{
			LoadGameIsOver.GetComponent<SpriteText>().Text = string.Empty;
		}

		// Bits 1, 2, 4 and 8 of the mask switch the icons for players 1 to 4.
		if((mapMask & 1) == 0)	// Player 1
		{
			LoadPlayer1.renderer.enabled = false;
		}
		else
		{
			LoadPlayer1.renderer.enabled = true;
		}
		
		if((mapMask & 2) == 0)	// Player 2
		{
			LoadPlayer2.renderer.enabled = false;
		}
		else
		{
			LoadPlayer2.renderer.enabled = true;
		}
		
		if((mapMask & 4) == 0)	// Player 3
		{
			LoadPlayer3.renderer.enabled = false;
		}
		else
		{
			LoadPlayer3.renderer.enabled = true;
		}
		
		if((mapMask & 8) == 0)	// Player 4
		{
			LoadPlayer4.renderer.enabled = false;
		}
		else
		{
			LoadPlayer4.renderer.enabled = true;
		}
		
		// A slot becomes loadable once it has reported data.
		GameObject.Find("LoadSlot"+slotNum.ToString()+"/LoadSlotButton").GetComponent<UIButton>().controlIsEnabled = true;
		
		// Stores the turn for the overwrite check in Save0 to Save4. Slot digits above 4 are not
		// stored.
		switch(slotNum)
		{
		case 0:
			saveTurn0 = turnNum;
			break;
		case 1:
			saveTurn1 = turnNum;
			break;
		case 2:
			saveTurn2 = turnNum;
			break;
		case 3:
			saveTurn3 = turnNum;
			break;
		case 4:
			saveTurn4 = turnNum;
			break;
		}
	}
	
	/// <summary>
	/// The history buttons forward straight to the controller. UndoMove is the only one routed
	/// through UViewController.
	/// </summary>
	private void RewindMove()
	{
		ChessController.Instance.rewindOneMove();
	}
	
	private void ForwardMove()
	{
		ChessController.Instance.forwardOneMove();
	}
	
	private void UndoMove()
	{
		UViewController.sendUndoMove();
	}
	
	private void GoToEnd()
	{
		ChessController.Instance.forwardAllMoves();
	}
	
	private void GoToStart()
	{
		ChessController.Instance.rewindAllMoves();
	}
}
