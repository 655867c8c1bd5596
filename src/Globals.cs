/*
 * Holds game-wide settings as static fields and, as a scene component, drives the visuals of a
 * four-player board. It indexes scene pieces by a three-character ID, swaps prefabs and meshes
 * when a piece changes type, spawns move targets and captured-piece miniatures in eight graveyard
 * rows, and orbits the camera around the origin. Commands arrive as fixed-width strings through
 * the public methods. Taps go out to ChessController as object names prefixed with
 * broadcastMovesPlayer. Update runs the frame-by-frame work: graveyard rise and sink, burst fade,
 * drag momentum and camera easing, with removal of all graveyards reported back through
 * animationsComplete.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Globals : MonoBehaviour {

	public static int	liteIsEnabled		= 1;
	public static int   pieceQuality		= 2;
	public static int   envEffects			= 0;
	public static float musicVol			= 0.5f;
	public static float sfxVol				= 1f;
	public static int   gettingStarted		= 1;
	public static int   broadcastMovesPlayer= 0;

	public static int	numPlayers			= 4;
	public static int	gameVariation		= 1;
	public static int	p1Type				= 1;
	public static int	p2Type				= 1;
	public static int	p3Type				= 1;
	public static int	p4Type				= 1;
	public static int	turnLength			= 3;
	public static int	gameLength			= 3;
	public static int[] playerPos			= new int[4];
	public static string localPlayerID 		= "";
	public static bool	inPromotion			= false;
	/// <summary>
	/// Set in Awake from the aspect ratio: 0 at 4:3, and about 8.84 at 16:9 (1.7778/1.333 - 1 =
	/// 0.3337, times 26.5).
	/// </summary>
	public static float screenXOffset;

	public Transform	mainCamera;
	public Transform	target;
	public Transform	powerBurst;
	public Transform	kingPiece;
	public Transform	queenPiece;
	public Transform	rookPiece;
	public Transform	bishopPiece;
	public Transform	knightPiece;
	public Transform	pawnPiece;
	public Mesh			king1;
	public Mesh			king2;
	public Mesh			king3;
	public Mesh			king4;
	public Mesh			queen1;
	public Mesh			queen2;
	public Mesh			queen3;
	public Mesh			queen4;
	public Mesh			rook1;
	public Mesh			rook2;
	public Mesh			rook3;
	public Mesh			rook4;
	public Mesh			bishop1;
	public Mesh			bishop2;
	public Mesh			bishop3;
	public Mesh			bishop4;
	public Mesh			knight1;
	public Mesh			knight2;
	public Mesh			knight3;
	public Mesh			knight4;
	public Mesh			pawn1;
	public Mesh			pawn2;
	public Mesh			pawn3;
	public Mesh			pawn4;
	public	Material	color0;
	public	Material	color1;
	public	Material	color2;
	public	Material	color3;

	public static bool startingGame	= false;
	public static bool iAmServer	= false;
	public static bool oldHardware  = false;

	/// <summary>
	/// Keyed by piece type code 1 to 6, in the order king, queen, rook, bishop, knight, pawn.
	/// </summary>
	private Dictionary<int,Transform>	piecePrefabs	= new Dictionary<int, Transform>();
	/// <summary>
	/// Keyed by type*10 plus a variant 1 to 4, so 23 is queen3; ChangePieceMeshQuality builds these
	/// keys from pieceQuality.
	/// </summary>
	private Dictionary<int,Mesh> 		pieceMesh 		= new Dictionary<int, Mesh>();
	private Dictionary<int,Material> 	pieceColors	 	= new Dictionary<int, Material>();
	/// <summary>
	/// Keyed by the three-character piece ID cut from the object name; ChangePieceTo replaces the
	/// value when it swaps the object.
	/// </summary>
	private Dictionary<string,GameObject> thePieces 	= new Dictionary<string, GameObject>();
	private Dictionary<string,int> 		thePiecesType 	= new Dictionary<string, int>();
	/// <summary>
	/// Keyed by the spawned object name "Graveyard" + player + column + slot, which
	/// RemoveGraveyardPiece rebuilds to find a piece again.
	/// </summary>
	private Dictionary<string,Transform> theGraveyards 	= new Dictionary<string, Transform>();
	/// <summary>
	/// Target position per graveyard piece: y above -0.5 means rise to 0, otherwise sink to -1 and
	/// be destroyed.
	/// </summary>
	private Dictionary<string,Vector3>	activeGraveyard = new Dictionary<string, Vector3>();
	/// <summary>
	/// Keys finished during Update's loop over activeGraveyard, removed only after that loop
	/// because a Dictionary cannot change while it is enumerated.
	/// </summary>
	private Dictionary<string,string>	clearingGraveyard = new Dictionary<string, string>();
	private ArrayList					targetList 		= new ArrayList();
	/// <summary>
	/// Piece count per graveyard row, indexed player*2 + column (0 for pawns, 1 for others).
	/// </summary>
	private int[]						graveyards		= new int[8];
	private string 						renderQuality 	= "";

	/// <summary>
	/// -1 when idle; otherwise the seconds elapsed since DestroyGraveyards started sinking every
	/// graveyard piece.
	/// </summary>
	private float destroyGraveyard					= -1f;
	private Transform burstEffect;
	private float burstOnAt = 0f;

	/// <summary>
	/// Camera azimuth in radians, kept within 0 to 6.28318 by UpdatePosition; elevation is the
	/// angle down from the vertical axis.
	/// </summary>
	private float degree 		= 5.495f;
	private float elevation 	= 1.0227f;
	private float eDir			= 1f;
	private float yPos;
	private float radius		= 23f;
	private float maxZoom		= 31f;
	private float minZoom		= 20.931f;
	private float scaleMult		= 1f;
	
	private Vector3 graveyardPos;
	private Vector3 graveyardInitPos;
	/// <summary>
	/// True while a touch that began on empty space is orbiting the camera.
	/// </summary>
	private bool rotBoard		= false;
	/// <summary>
	/// True while rotateToPlayer's two-second camera ease is running.
	/// </summary>
	private bool pdMove			= false;
	private float pdMoveStart;
	private float pdMoveFromDegree;
	private float pdMoveFromElevation;
	private float pdMoveToDegree;
	private float pdMoveToElevation;
	private float startTouchPosX;
	private float startTouchPosY;
	/// <summary>
	/// Drag velocity in pixels; it keeps turning the camera after release and decays in Update.
	/// </summary>
	private float touchDifx		= 0f;
	private float touchDify		= 0f;
	private float storeDegree;
	private float storeElevation;

	// Use this for initialization
	void Awake () {
		Debug.Log("Globals Started...");
		// For example, 1024x768 gives aspRec 1.333 and adjustment 0, so screenXOffset is 0.
		float aspRec 		= (float)Screen.width/(float)Screen.height;
		float adjustment    = ((aspRec/1.333f)-1);
		screenXOffset		= adjustment * 26.5f;
		Debug.Log("Screen "+Screen.width+"x"+Screen.height+" aspRec = "+aspRec+" adjustment is "+screenXOffset);

		// Engine setup runs before any piece or graveyard state is built here.
		ChessEngine.Instance.initEngine();

		// Lower sensitivity on very wide screens: each drag step in TapSelect is scaled by
		// scaleMult.
		if(Screen.width > 2000) {
			scaleMult = 0.75f;
		}

		// Pieces stay hidden until GEnablePiece turns them on; characters 5 to 7 of the name are
		// the ID, after a five-character prefix such as "Piece".
		foreach(GameObject piece in GameObject.FindGameObjectsWithTag("Piece")) {
			piece.SetActive(false);
			string existPID = piece.name.Substring(5, 3);
			thePieces[existPID] = piece;
		}
		piecePrefabs[1] 				= kingPiece;
		piecePrefabs[2] 				= queenPiece;
		piecePrefabs[3] 				= rookPiece;
		piecePrefabs[4] 				= bishopPiece;
		piecePrefabs[5] 				= knightPiece;
		piecePrefabs[6] 				= pawnPiece;
		pieceMesh[11] 					= king1;
		pieceMesh[12] 					= king2;
		pieceMesh[13] 					= king3;
		pieceMesh[14] 					= king4;
		pieceMesh[21] 					= queen1;
		pieceMesh[22] 					= queen2;
		pieceMesh[23] 					= queen3;
		pieceMesh[24] 					= queen4;
		pieceMesh[31] 					= rook1;
		pieceMesh[32] 					= rook2;
		pieceMesh[33] 					= rook3;
		pieceMesh[34] 					= rook4;
		pieceMesh[41] 					= bishop1;
		pieceMesh[42] 					= bishop2;
		pieceMesh[43] 					= bishop3;
		pieceMesh[44] 					= bishop4;
		pieceMesh[51] 					= knight1;
		pieceMesh[52] 					= knight2;
		pieceMesh[53] 					= knight3;
		pieceMesh[54] 					= knight4;
		pieceMesh[61] 					= pawn1;
		pieceMesh[62] 					= pawn2;
		pieceMesh[63] 					= pawn3;
		pieceMesh[64] 					= pawn4;
		pieceColors[0] 					= color0;
		pieceColors[1] 					= color1;
		pieceColors[2] 					= color2;
		pieceColors[3] 					= color3;
		
		destroyGraveyard 				= -1f;
		graveyards[0] 					= 0;
		graveyards[1] 					= 0;
		graveyards[2] 					= 0;
		graveyards[3] 					= 0;
		graveyards[4] 					= 0;
		graveyards[5] 					= 0;
		graveyards[6] 					= 0;
		graveyards[7] 					= 0;

		// Applies the named Unity quality level, provided it exists in QualitySettings.names.
		setQualityLevel("Beautiful");

		startingGame 					= false;

		// Promotion choices, the tap listener and the zoom range are set up only in Scene0, which
		// then places the camera at its starting angle.
		if (Application.loadedLevelName == "Scene0") {
			GameObject.Find("Promote0").renderer.enabled 	= false;
			GameObject.Find("Promote0").collider.enabled 	= false;
			GameObject.Find("Promote1").renderer.enabled 	= false;
			GameObject.Find("Promote1").collider.enabled 	= false;
			GameObject.Find("Promote2").renderer.enabled 	= false;
			GameObject.Find("Promote2").collider.enabled 	= false;
			GameObject.Find("Promote3").renderer.enabled 	= false;
			GameObject.Find("Promote3").collider.enabled 	= false;

			UIManager.instance.AddMouseTouchPtrListener(TapSelect);

				maxZoom = 31f;
				minZoom = 21f;

			UpdatePosition();
		}
	}

	void Start () {
	}
	
	void Update () {
		// A rising piece climbs one unit per second until y reaches 0, then snaps to its target
		// and is queued for removal. A sinking piece drops until y is -1, then its object is
		// destroyed and its entry removed.
		if(activeGraveyard.Count > 0) {
			foreach(KeyValuePair<string, Vector3> entry in activeGraveyard) {
				if(entry.Value.y > -0.5f) {
					if(theGraveyards[entry.Key].transform.position.y < 0) {
						yPos = theGraveyards[entry.Key].transform.position.y + Time.deltaTime;
						if(yPos>0) yPos = 0f;

						theGraveyards[entry.Key].transform.position = new Vector3(entry.Value.x, yPos, entry.Value.z);
					} else {
						theGraveyards[entry.Key].transform.position = new Vector3(entry.Value.x, entry.Value.y, entry.Value.z);
						clearingGraveyard[entry.Key] = entry.Key;
					}
				} else {
					if(theGraveyards[entry.Key].transform.position.y > -1f) {
						yPos = theGraveyards[entry.Key].transform.position.y - Time.deltaTime;

						theGraveyards[entry.Key].transform.position = new Vector3(entry.Value.x, yPos, entry.Value.z);
					} else {	// too low
						GameObject curGraveyard = theGraveyards[entry.Key].gameObject;
						Destroy(curGraveyard);
						theGraveyards.Remove(entry.Key);
						clearingGraveyard[entry.Key] = entry.Key;
					}
				}
			}
		}

		// Finished keys are dropped from activeGraveyard only here, after the loop above has
		// ended.
		if(clearingGraveyard.Count>0) {
			foreach(KeyValuePair<string, string> entry in clearingGraveyard) {
				activeGraveyard.Remove(entry.Value);
			}
			clearingGraveyard.Clear();
		}

		// All graveyard pieces sink for just over one second. Then every object is destroyed, the
		// row counters are reset and the controller is told the animation is over.
		if(destroyGraveyard >=0) {
			foreach(KeyValuePair<string, Transform> entry in theGraveyards) {
				GameObject curGraveyard = entry.Value.gameObject;
				curGraveyard.transform.position = new Vector3(curGraveyard.transform.position.x, (curGraveyard.transform.position.y - Time.deltaTime), curGraveyard.transform.position.z);
			}
			destroyGraveyard += Time.deltaTime;

			if(destroyGraveyard>1f) {
				foreach(KeyValuePair<string, Transform> entry in theGraveyards) {
					GameObject curGraveyard = entry.Value.gameObject;
					Destroy(curGraveyard);
				}
				theGraveyards.Clear();
				activeGraveyard.Clear();
				for(int x=0; x<8; x++) {
					graveyards[x] = 0;
				}

				// send response
				ChessController.Instance.animationsComplete();

				destroyGraveyard = -1f;
			}
		}

		// Burst particles stop emitting 1.5 s after ChangePieceTo starts them; ChangePieceTo
		// destroys the object at 4 s.
		if(burstOnAt>0 && Time.time - burstOnAt>1.5f) {
			burstEffect.gameObject.particleEmitter.emit = false;
			foreach( ParticleEmitter curpa in burstEffect.gameObject.GetComponentsInChildren<ParticleEmitter>()) {	
				curpa.emit = false;
			}
			burstOnAt = 0;
		}

		// Momentum decays by a factor per second: touchDifx 100 falls to about 16 after one
		// second, and the vertical velocity decays faster. Each value snaps to zero once it drops
		// below 1.
		if(rotBoard == false) {
			if(touchDifx != 0f || touchDify != 0) {
				touchDifx = touchDifx * Mathf.Pow(0.16f, Time.deltaTime);
				touchDify = touchDify * Mathf.Pow(0.08f, Time.deltaTime);
				degree 		-= (touchDifx) * 0.002f;
				elevation  	 = Mathf.Clamp( elevation + (touchDify) * 0.0015f, 0.26f, 1.22f);
				UpdatePosition();
				if(Mathf.Abs(touchDifx)<1) touchDifx=0f;
				if(Mathf.Abs(touchDify)<1) touchDify=0f;
			}
		}

		// Eases over two seconds: t is a smoothstep of half the elapsed time, and Clerp turns the
		// short way around the circle. After two seconds the camera snaps to the target.
		if(pdMove) {
			if(Time.time - pdMoveStart > 2) {
				degree = pdMoveToDegree;
				elevation = pdMoveToElevation;
				pdMove = false;
			} else {
				float t = Mathf.SmoothStep(0, 1, (Time.time - pdMoveStart)*.5f);
				degree = Clerp (pdMoveFromDegree, pdMoveToDegree, t);
				elevation = ((pdMoveToElevation - pdMoveFromElevation)*t) + pdMoveFromElevation;
			}
			UpdatePosition();
		}

		// Mouse input reaches HandleTouch only when no fingers are down, using a fixed finger id
		// of 10.
		if (Input.touchCount == 0) {

			if (Input.GetMouseButtonDown(0)) {
				HandleTouch(10, Camera.main.ScreenToWorldPoint(Input.mousePosition), TouchPhase.Began);
			}
			if (Input.GetMouseButton (0)) {
				HandleTouch(10, Camera.main.ScreenToWorldPoint(Input.mousePosition), TouchPhase.Moved);
			}
			if (Input.GetMouseButtonUp (0)) {
				HandleTouch(10, Camera.main.ScreenToWorldPoint(Input.mousePosition), TouchPhase.Ended);
			}
		}
	}

	private void HandleTouch(int touchFingerId, Vector3 touchPosition, TouchPhase touchPhase) {
		Debug.Log("Handle mouse event");
		switch (touchPhase) {
		case TouchPhase.Began:
			break;
			
		    case TouchPhase.Moved:
			break;
			
		    case TouchPhase.Ended:
			break;
		}
	}

	/// <summary>
	/// An unknown name changes nothing and leaves renderQuality as it was, so a later call with a
	/// valid name still applies.
	/// </summary>
	public void setQualityLevel( string qLevel ) {
		if(renderQuality != qLevel) {
			string[] names = QualitySettings.names;
			for(int i = 0; i < names.Length; i++)  {
				if(names[i]==qLevel) {
					QualitySettings.SetQualityLevel(i, true);
					renderQuality = qLevel;
				}
			}
		}
	}

	/// <summary>
	/// The four seats are a quarter turn (1.57 rad) apart at the same elevation; any other number
	/// reuses the previous target values. Clearing rotBoard stops a drag from fighting the ease.
	/// </summary>
	public void rotateToPlayer(int player) {
		pdMoveFromDegree = degree;
		pdMoveFromElevation = elevation;
		switch(player) {
		case 1: pdMoveToDegree = 3.925f; 	pdMoveToElevation = 1.0227f;	break;
		case 2: pdMoveToDegree = 2.355f;	pdMoveToElevation = 1.0227f;	break;
		case 3: pdMoveToDegree = 0.785f;	pdMoveToElevation = 1.0227f;	break;
		case 4: pdMoveToDegree = 5.495f;	pdMoveToElevation = 1.0227f;	break;
		}
		pdMove = true;
		pdMoveStart = Time.time;
		rotBoard = false;
	}

	/// <summary>
	/// Taps that hit UI are ignored. Otherwise the first four characters of the hit object's name
	/// choose the action; for "Home" objects, character 5 is the player digit. A miss, or a hit on
	/// anything else, starts a camera orbit.
	/// </summary>
	private void TapSelect(POINTER_INFO ptr) {
		if (UIManager.instance.DidPointerHitUI(ptr.id)) {
			return;
		}
	    // One finger touching
	    foreach (Touch touch in Input.touches) {
	        // Check if the finger is on the screen
	        if (touch.phase == TouchPhase.Began) {
		        // Send a Ray from the current touch position
		        Ray ray = Camera.main.ScreenPointToRay(touch.position);
		        RaycastHit hit;
		       
		        // if it hits a collider, check for home button, else send to piece
		        if (Physics.Raycast(ray, out hit)) {
					if(hit.transform.name.Substring(0, 4) == "Home") {
						int player = int.Parse(hit.transform.name.Substring(5, 1));
						rotateToPlayer(player);
					} else if(hit.transform.name.Substring(0, 4) == "Piec") {
						ChessController.Instance.recPieceTouchFromUI(broadcastMovesPlayer + hit.transform.name);
						rotBoard = false;
					} else if(hit.transform.name.Substring(0, 4) == "Targ") {
						ChessController.Instance.recTargetTouchFromUI(broadcastMovesPlayer + hit.transform.name);
						rotBoard = false;
					} else if(hit.transform.name.Substring(0, 4) == "Prom") {
						ChessController.Instance.recPromoteTouchFromUI(broadcastMovesPlayer + hit.transform.name);
						rotBoard = false;
					} else {
						rotBoard = true;
					}
		        } else {
					rotBoard = true;
				}
				// Drags that begin inside a 90x70-pixel area at either bottom corner never orbit.
				// Any other orbit cancels a running camera ease.
				if (rotBoard) {
					startTouchPosX = Input.GetTouch(0).position.x;//1 for second touch
					startTouchPosY = Input.GetTouch(0).position.y;//1 for second touch
					if((startTouchPosX < 90 && startTouchPosY < 70) || (startTouchPosX > (Screen.width-90) && startTouchPosY < 70)) {
						rotBoard = false;
					} else {
						rotBoard = true;
						pdMove = false;
					}
				}
	        } else if(rotBoard) {
				touchDify = (touchDify + (Input.GetTouch(0).position.y - startTouchPosY))*0.5f*scaleMult;
				if(Input.GetTouch(0).position.y > Screen.height*.5) {
					touchDifx = (touchDifx - (Input.GetTouch(0).position.x - startTouchPosX))*0.5f*scaleMult;
				} else {
					touchDifx = (touchDifx + (Input.GetTouch(0).position.x - startTouchPosX))*0.5f*scaleMult;
				}
				degree 		-= (touchDifx) * 0.002f;
				elevation  	 = Mathf.Clamp( elevation + (touchDify) * 0.0015f, 0.26f, 1.22f);
				UpdatePosition();
				startTouchPosX = Input.GetTouch(0).position.x;//1 for second touch
				startTouchPosY = Input.GetTouch(0).position.y;//1 for second touch
			}
			// Release ends the drag; any leftover velocity keeps turning the camera through
			// Update's momentum block.
			if(touch.phase == TouchPhase.Ended) {
				rotBoard = false;
			}
		}
	}

	/// <summary>
	/// The degree wrap only handles overshoot of less than one full turn per call, which holds for
	/// the small steps fed here.
	/// </summary>
	private void UpdatePosition() {
		if(degree>6.28318f) degree-=6.28318f;
		if(degree<0) degree = 6.28318f+degree;
		// change radius to compensate for "flat" screen or non-widescreen
		radius 				= maxZoom - ((maxZoom-minZoom)*((elevation - 0.26f)/(1.22f - 0.26f))); // with elevations min of 0.26 and max of 1.22

		// Spherical coordinates with elevation measured from the Y axis; the camera then faces the
		// origin.
		mainCamera.transform.position = new Vector3(	(radius * Mathf.Sin(elevation) * Mathf.Cos(degree)), 
													 	(radius * Mathf.Cos(elevation)), 
													 	(radius * Mathf.Sin(elevation) * Mathf.Sin(degree))	);
		mainCamera.transform.LookAt(Vector3.zero);
	}

    /// <summary>
    /// Smoothstep easing followed by a lerp; value 0.25 maps to 0.15625 of the way from start to
    /// end.
    /// </summary>
    public static float Hermite(float start, float end, float value) {
        return Mathf.Lerp(start, end, value * value * (3.0f - 2.0f * value));
    }
	
	/// <summary>
	/// Interpolates an angle the short way around a 6.28318 circle. For example, start 6.0 and end
	/// 0.5 differ by -5.5, below -half, so the angle moves forward by 0.78318*value. At value 1
	/// this gives 6.78318, which UpdatePosition wraps.
	/// </summary>
	public static float Clerp(float start, float end, float value)
	{
		float min 		= 0.0f;
		float max 		= 6.28318f;
		float half 		= Mathf.Abs((max - min) / 2.0f);
		float retval	= 0.0f;
		float diff 		= 0.0f;
		if ((end - start) < -half)
		{
			diff 		= ((max - start) + end) * value;
			retval		= start + diff;
		}
		else if ((end - start) > half)
		{
			diff 		= -((max - end) + start) * value;
			retval		= start + diff;
		}
		else
		{
			retval 		= start + ((end - start) * value);
		}
		return retval;
	}

	/// <summary>
	/// Maps a 14x14 grid cell (0 to 13) to world space at 0.954 spacing, centred on the origin.
	/// Cells in the 3x3 corner blocks are pulled toward the inner edge. For example, (0,0) becomes
	/// 1.27 before scaling, so world x is about -4.968. An off-board cell goes to y -3.
	/// </summary>
	public static Vector3 xyToPosition(Vector2 xy) {
		if(xy.x >= 0) {	// if off board it's -1, -1
            // x and y rounded to correspond to matrix positions 
            float x, y;
            if(xy.x <= 2 &&  xy.y <= 2) { // lda 
                x = xy.x + (2f - xy.x) * 0.56f + 0.15f;
                y = xy.y + (2f - xy.y) * 0.56f + 0.15f;
            } else if(xy.x <= 2 &&  xy.y >= 11) { // ldb
                x = xy.x + (2f - xy.x) * 0.56f + 0.15f;
                y = xy.y - (xy.y - 11f) * 0.56f - 0.15f;
            } else if(xy.x >= 11 &&  xy.y >= 11) { // rdb
                x = xy.x - (xy.x - 11f) * 0.56f - 0.15f;
                y = xy.y - (xy.y - 11f) * 0.56f - 0.15f;
            } else if(xy.x >= 11 &&  xy.y <= 2) { // rda
                x = xy.x - (xy.x - 11f) * 0.56f - 0.15f;
                y = xy.y + (2f - xy.y) * 0.56f + 0.15f;
            } else {
                x = xy.x; y = xy.y;
            }
            // inner backs have higher z than front inners, outer backs higher still
            float z;
            // Only the diagonal corner cells are raised: 0.3 at the outermost, down to 0.1 at the
            // third.
            if(xy.x == 0f && xy.y == 0f || xy.x == 0f && xy.y == 13f || xy.x == 13f && xy.y == 13f || xy.x == 13f && xy.y == 0f) {
                z = 0.3f;
            } else if(xy.x == 1f && xy.y == 1f || xy.x == 1f && xy.y == 12f || xy.x == 12f && xy.y == 12f || xy.x == 12f && xy.y == 1f) {
                z = 0.2f;
            } else if(xy.x == 2f && xy.y == 2f || xy.x == 2f && xy.y == 11f || xy.x == 11f && xy.y == 11f || xy.x == 11f && xy.y == 2f) {
                z = 0.1f;
            } else {
                z = 0f;
            }
            return new Vector3(-6.18f + x * 0.954f, z, -6.18f + y * 0.954f );
        } else {
			return new Vector3(0f, -3f, 0f);
		}
	}
	
	public Vector2 posForGraveyard(int index) {
		// graveyards# (from bottom) 0: RV, 1: RP, 2: LV, 3: LP, 4: BV, 5: BP, 6: FV, 7: FP
		// V has room for 10, P has room for 6
		float x = 0f;
		float z = 0f;
		switch(index) {
		case 0:
			if(graveyards[index]<10) {
				x = -6.93f;								z = -3.50f + (0.28f*graveyards[index]);	
			} else {
				x = -7.21f;								z = -3.50f + (0.28f*(graveyards[index]-10));	
			}
			break;
		case 1:
			if(graveyards[index]<10) {
				x = -3.5f + (0.33f*graveyards[index]);	z = -6.93f;	
			} else {
				x = -3.5f + (0.33f*(graveyards[index]-10));	z = -7.26f;	
			}
			break;
		case 2:
			if(graveyards[index]<10) {
				x = -3.5f + (0.28f*graveyards[index]);	z =  6.93f;	
			} else {
				x = -3.5f + (0.28f*(graveyards[index]-10));	z =  7.21f;	
			}
			break;
		case 3:
			if(graveyards[index]<10) {
				x = -6.93f;								z =  3.5f - (0.33f*graveyards[index]);	
			} else {
				x = -7.26f;								z =  3.5f - (0.33f*(graveyards[index]-10));	
			}
			break;
		case 4:
			if(graveyards[index]<10) {
				x =  6.93f;								z =  3.5f - (0.28f*graveyards[index]);	
			} else {
				x =  7.21f;								z =  3.5f - (0.28f*(graveyards[index]-10));	
			}
			break;
		case 5:
			if(graveyards[index]<10) {
				x =  3.5f - (0.33f*graveyards[index]);	z =  6.93f;	
			} else {
				x =  3.5f - (0.33f*(graveyards[index]-10));	z =  7.26f;	
			}
			break;
		case 6:
			if(graveyards[index]<10) {
				x =  3.5f - (0.28f*graveyards[index]);	z = -6.93f;	
			} else {
				x =  3.5f - (0.28f*(graveyards[index]-10));	z = -7.21f;	
			}
			break;
		case 7:
			if(graveyards[index]<10) {
				x =  6.93f;								z = -3.5f + (0.33f*graveyards[index]);	
			} else {
				x =  7.26f;								z = -3.5f + (0.33f*(graveyards[index]-10));	
			}
			break;
		}
		return new Vector2(x, z);
	}
	

	/// <summary>
	/// Fixed-width message: ID in characters 0 to 2, direction in 3 to 4, grid position in 5 to 6,
	/// type digit at 7. The ID must already be in thePieces from Awake. The recorded type lets
	/// later mesh-quality changes find the piece.
	/// </summary>
	public void GEnablePiece(string piece, bool inGame) {
		// clean incoming string
		string pID		= piece.Substring(0, 3);
		string pDir 	= piece.Substring(3, 2);
		string gPos		= piece.Substring(5, 2);
		string pTypeStr = piece.Substring(7, 1);

		int pType		= int.Parse(pTypeStr);
		thePiecesType[pID] = pType;
		
		// get prefab based on type, setup and activate
		GameObject activatePiece		= thePieces[pID];
		activatePiece.SetActive(true);

		PieceScript pScript 			= activatePiece.GetComponent<PieceScript>();
		pScript.EnablePiece(pDir, gPos, inGame);
	}

	/// <summary>
	/// Reads consecutive three-character IDs until the string runs out; for example, a
	/// six-character string targets two pieces.
	/// </summary>
	public void TargetPieces(string targetList) {
		bool tLoop			= true;
		string tList;
		int tCount 			= 0;
		while(tLoop == true) {
			if(targetList.Length>(tCount*3)) {
				tList					= targetList.Substring(tCount*3, 3);
				GameObject tFromPieceG	= thePieces[tList];
				PieceScript tFromPieceS	= tFromPieceG.GetComponent<PieceScript>();
				tFromPieceS.TargetPiece("");
				tCount++;
			} else {
				tLoop = false;
			}
		}
	}

	/// <summary>
	/// X is in characters 0 to 1 and Y in 3 to 4, with character 2 skipped. The name "Target"+x+y
	/// is what TapSelect matches by its "Targ" prefix.
	/// </summary>
	public void SetupTarget(string message) {
		Vector2 boardXY;
		string boardXStr		= message.Substring(0, 2);
		string boardYStr		= message.Substring(3, 2);
		boardXY.x				= float.Parse(boardXStr);
		boardXY.y				= float.Parse(boardYStr);
		Vector3 targetPos		= xyToPosition(boardXY);
		
		Transform cl = Instantiate(target, new Vector3(targetPos.x, targetPos.y+0.005f, targetPos.z), Quaternion.identity) as Transform;
		cl.transform.name		= "Target"+boardXStr+boardYStr;
		targetList.Add(cl.gameObject);
	}
	
	/// <summary>
	/// Emission stops at once, but each target is destroyed only after two seconds so its particles
	/// can fade.
	/// </summary>
	public void RemoveAllTargets() {
		foreach (GameObject target in targetList) {
			foreach( ParticleEmitter curpa in target.GetComponentsInChildren<ParticleEmitter>()) {	
				curpa.emit = false;
			}
			Destroy(target, 2);
		}
		targetList.Clear();
		foreach(KeyValuePair<string, GameObject> piece in thePieces) {
			GameObject bPiece = piece.Value.gameObject;
			PieceScript bPieceS	= bPiece.GetComponent<PieceScript>();
			if(bPieceS.isAttackable) {
				bPieceS.RemoveAttackable("");
			}
		}
	}
	
	public void UntargetAllPieces() {
		foreach(KeyValuePair<string, GameObject> piece in thePieces) {
			GameObject bPiece = piece.Value.gameObject;
			PieceScript bPieceS	= bPiece.GetComponent<PieceScript>();
			if(bPieceS.isTargeted) bPieceS.UntargetPiece("");
			if(bPieceS.isSelected) bPieceS.DeselectPiece("");
			if(bPieceS.isAttackable) bPieceS.RemoveAttackable("");
		}
	}
	
	/// <summary>
	/// Message is the ID, a type digit and a flag; the sound plays only when the flag is 0. A type
	/// outside 1 to 6 becomes a queen. The new object keeps the old position, rotation and
	/// material, and replaces the old one in thePieces.
	/// </summary>
	public void ChangePieceTo(string pieceTypeStr) {
		string pID		= pieceTypeStr.Substring(0, 3);
		string pTypeStr = pieceTypeStr.Substring(3, 1);
		int pType		= int.Parse(pTypeStr);
		int isStep		= int.Parse(pieceTypeStr.Substring(4, 1));

		GameObject oldPiece		= thePieces[pID];
		Vector3 oldPos			= oldPiece.transform.position;
		Vector3 burstPos 		= new Vector3(oldPos.x, 0.5f, oldPos.z);
		Quaternion oldRot		= oldPiece.transform.rotation;
		Material oldMat			= oldPiece.renderer.material;
		
		thePiecesType[pID]		= pType;
		burstEffect  		= Instantiate(powerBurst, burstPos, Quaternion.identity) as Transform;
		burstEffect.gameObject.particleEmitter.emit = true;
		Destroy(burstEffect.gameObject, 4);
		burstOnAt = Time.time;
		if(isStep==0) {
			burstEffect.audio.volume = sfxVol;
			burstEffect.audio.Play();
		}

		if(pType<1 | pType>6) pType = 2;
		Transform cl 			= Instantiate(piecePrefabs[pType], oldPos, oldRot) as Transform;
		if(pType == 2) cl.localScale = new Vector3(0.9f, 0.9f, 0.9f);
		else cl.transform.localScale = new Vector3(1f, 1f, 1f);
		ChangePieceMeshQuality(cl.gameObject, pType);
		cl.renderer.material	= oldMat;
		cl.transform.name		= "Piece"+pID;
		
		Destroy(oldPiece);
		thePieces[pID] 			= cl.gameObject;
		inPromotion				= true;
	}

	public void ChangePieceMeshQuality(GameObject aPiece, int pieceType) {
		// For example, type 5 at pieceQuality 2 gives key 53 (knight3), so pieceQuality must stay
		// within 0 to 3.
		int sampleMeshID		= (pieceType*10)+(pieceQuality+1);
		MeshFilter aPieceMF		= (MeshFilter)aPiece.GetComponent(typeof(MeshFilter));
		aPieceMF.mesh			= pieceMesh[sampleMeshID];
	}

	/// <summary>
	/// Only pieces with a recorded type are updated, meaning those passed through GEnablePiece or
	/// ChangePieceTo.
	/// </summary>
	public void ChangeAllPiecesMeshQuality() {
		foreach(KeyValuePair<string, GameObject> piece in thePieces) {
			GameObject aPiece = piece.Value.gameObject;
			if(thePiecesType.ContainsKey(piece.Key)) {
				ChangePieceMeshQuality(aPiece, thePiecesType[piece.Key]);
			}
		}
	}
	
	/// <summary>
	/// Digits are player, type and colour. Pawns use column 0 and other types column 1, so player
	/// 2's knight goes to row 5. The piece spawns at y -1 and Update raises it to 0.
	/// </summary>
	public void AddGraveyardPiece(string message) {
		int p 					= int.Parse(message.Substring(0, 1));
		int pType 				= int.Parse(message.Substring(1, 1));
		int pColor				= int.Parse(message.Substring(2, 1));
		int pColumn;
		if(pType==6) pColumn = 0; else pColumn = 1;
		int pIndex 				= (p*2)+pColumn;
		Vector2 graveXZ 		= posForGraveyard(pIndex);
		graveyardPos 			= new Vector3(graveXZ.x, 0f, graveXZ.y);
		graveyardInitPos		= new Vector3(graveXZ.x, -1f, graveXZ.y);
		
		// This check runs after the column is chosen, so an out-of-range type goes to column 1 but
		// shows a pawn.
		if(pType<1 | pType>6) pType = 6;
		Transform cl 			= Instantiate(piecePrefabs[pType], graveyardInitPos, Quaternion.identity) as Transform;
		if(pType == 2) cl.localScale = new Vector3(0.36f, 0.36f, 0.36f);
		else cl.localScale		= new Vector3(0.4f, 0.4f, 0.4f);
		ChangePieceMeshQuality(cl.gameObject, pType);
		cl.renderer.material	= pieceColors[pColor];
		cl.renderer.enabled 	= true;
		// The slot number is the count before the increment below, which matches the name
		// RemoveGraveyardPiece rebuilds after its decrement.
		cl.transform.name		= "Graveyard"+p.ToString()+pColumn.ToString()+graveyards[pIndex];
		theGraveyards[cl.transform.name] = cl;
		activeGraveyard[cl.transform.name] = graveyardPos;
		graveyards[pIndex]++;
	}

	/// <summary>
	/// Decrements first, so the most recently added piece in that row is the one aimed at y -1,
	/// which Update then sinks and destroys.
	/// </summary>
	public void RemoveGraveyardPiece(string message) {
		int p = int.Parse(message.Substring(0, 1));
		int pType = int.Parse(message.Substring(1, 1));
		int pColumn;
		if(pType==6) pColumn = 0; else pColumn = 1;
		int pIndex = (p*2)+pColumn;
		
		graveyards[pIndex]--;
		
		Vector2 graveXZ				= posForGraveyard(pIndex);
		graveyardInitPos			= new Vector3(graveXZ.x, -1f, graveXZ.y);
		activeGraveyard["Graveyard"+p.ToString()+pColumn.ToString()+graveyards[pIndex]] = graveyardInitPos;
	}

	/// <summary>
	/// Starts the timed sink handled in Update, which ends with animationsComplete.
	/// </summary>
	public void DestroyGraveyards() {
		destroyGraveyard = 0f;
	}
}
