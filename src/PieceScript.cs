using UnityEngine;

/// <summary>
/// On every piece object PieceNNN and on the piece prefabs: places, moves and marks one piece as the
/// controller's messages ask. Every move it is sent is answered by one animationsComplete.
/// </summary>
public class PieceScript : MonoBehaviour {

	public bool isSelected;
	public bool isTargeted;
	public bool isAttackable;
	public bool isInCheck;

	private bool hasBaseColor;
	private Color baseColor;
	private GameObject checkMarker;

	private bool moving;
	private Vector3 moveFrom;
	private Vector3 moveTo;
	private float moveStart;
	private float moveTime;

	void Start() {
		// A piece made by Globals.ChangePieceTo for a promotion answers the change the controller
		// counted once it is shown.
		if (Globals.inPromotion) {
			Globals.inPromotion = false;
			ChessController.Instance.animationsComplete();
		}
	}

	void Update() {
		if (moving) {
			float t = (Time.time - moveStart) / moveTime;
			transform.position = Vector3.Lerp(moveFrom, moveTo, t);
			if (t >= 1f) {
				FinishMove();
			}
		}
	}

	/// <summary>
	/// x and y are the two-digit board cell that Globals.GEnablePiece hands on.
	/// </summary>
	public void EnablePiece(string x, string y, bool inGame) {
		transform.position = Globals.xyToPosition(new Vector2(float.Parse(x), float.Parse(y)));
		renderer.enabled = true;
		collider.enabled = true;
	}

	/// <summary>
	/// Layout "xx,yyESA,w1w1,w2w2,O" as ChessController.viewMovePiece builds it: S 1 plays the move
	/// sound, A 2 moves faster for review. A piece sent off the board (x -1) goes below it. Every
	/// effect E is shown as a straight move.
	/// </summary>
	public void MovePieceTo(string moveStr) {
		if (moving) {
			FinishMove();
		}
		int x = int.Parse(moveStr.Substring(0, 2));
		int y = int.Parse(moveStr.Substring(3, 2));
		int sound = int.Parse(moveStr.Substring(6, 1));
		int speed = int.Parse(moveStr.Substring(7, 1));

		moveFrom = transform.position;
		moveTo = Globals.xyToPosition(new Vector2(x, y));
		moveTime = (speed == 2) ? 0.25f : 0.5f;
		moveStart = Time.time;
		moving = true;
		collider.enabled = (x >= 0);
		if (sound == 1 && audio != null) {
			audio.volume = Globals.sfxVol;
			audio.Play();
		}
	}

	private void FinishMove() {
		transform.position = moveTo;
		moving = false;
		ChessController.Instance.animationsComplete();
	}

	public void SelectPiece(string message) {
		isSelected = true;
		ShowMarks();
	}

	public void DeselectPiece(string message) {
		isSelected = false;
		ShowMarks();
	}

	public void TargetPiece(string message) {
		isTargeted = true;
		ShowMarks();
	}

	public void UntargetPiece(string message) {
		isTargeted = false;
		ShowMarks();
	}

	public void SetAttackable(string player) {
		isAttackable = true;
		ShowMarks();
	}

	public void RemoveAttackable(string message) {
		isAttackable = false;
		ShowMarks();
	}

	/// <summary>
	/// Three digits: in check 1/0, the attacking seat, from review 1/0.
	/// </summary>
	public void SetPlayerInCheck(string checkStr) {
		isInCheck = checkStr.Substring(0, 1) == "1";
		if (checkMarker == null) {
			checkMarker = new GameObject("InCheck");
			checkMarker.AddComponent<Renderer>();
			checkMarker.transform.parent = transform;
		}
		checkMarker.transform.position = transform.position + new Vector3(0f, 1.5f, 0f);
		checkMarker.renderer.enabled = isInCheck;
	}

	/// <summary>
	/// Tints the piece: red when attackable, yellow when selected, light when targeted.
	/// </summary>
	private void ShowMarks() {
		if (!hasBaseColor) {
			baseColor = renderer.material.color;
			hasBaseColor = true;
		}
		if (isAttackable) {
			renderer.material.color = new Color(1f, 0.2f, 0.2f, 1f);
		} else if (isSelected) {
			renderer.material.color = new Color(1f, 1f, 0.3f, 1f);
		} else if (isTargeted) {
			renderer.material.color = new Color(baseColor.r + 0.3f, baseColor.g + 0.3f, baseColor.b + 0.3f, baseColor.a);
		} else {
			renderer.material.color = baseColor;
		}
	}
}
