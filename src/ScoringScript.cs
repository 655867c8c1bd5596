using UnityEngine;

/// <summary>
/// On the object Scoring in Scene0: scores, turn, whose move it is, the move timer, the move
/// confirm panel and the big scoreboard.
/// </summary>
public class ScoringScript : MonoBehaviour {

	public SpriteText[] scoreTexts = new SpriteText[4];		// one per scoring slot
	public SpriteText turnText;
	public SpriteText playerIndicator;
	public SpriteText moveTimerText;
	public UIBistateInteractivePanel moveConfirmPanel;
	public UIBistateInteractivePanel bigScoreboard;
	public SpriteText[] bigScoreboardRows = new SpriteText[4];	// one per rank position

	private int indicatorSlot = -1;
	private bool timerRunning;
	private float timeLeft;

	void Update() {
		if (timerRunning) {
			timeLeft -= Time.deltaTime;
			moveTimerText.Text = Mathf.Clamp((int)(timeLeft + 0.999f), 0, 999).ToString();
			if (timeLeft <= 0f) {
				timerRunning = false;
				ChessController.Instance.timeoutRecForPlayer((short)(indicatorSlot + 1));
			}
		}
	}

	/// <summary>
	/// "sSSSKA": scoring slot, three-digit score, kings and alive.
	/// </summary>
	public void SetScore(string scoreStr) {
		int slot = int.Parse(scoreStr.Substring(0, 1));
		string alive = (scoreStr.Substring(5, 1) == "1") ? "" : "  Out";
		scoreTexts[slot].Text = "Score " + scoreStr.Substring(1, 3) + "  Kings " + scoreStr.Substring(4, 1) + alive;
	}

	public void SetTurn(string turnStr) {
		turnText.Text = "Turn " + turnStr;
	}

	/// <summary>
	/// "PS": seat + 1 and scoring slot, or "0-1" for nobody.
	/// </summary>
	public void SetPlayerIndicator(string indicatorStr) {
		if (indicatorStr == "0-1") {
			indicatorSlot = -1;
			playerIndicator.Text = string.Empty;
		} else {
			indicatorSlot = int.Parse(indicatorStr.Substring(1));
			playerIndicator.Text = "Player " + indicatorStr.Substring(0, 1) + " to move";
		}
	}

	/// <summary>
	/// Seconds for the move; 0 means no timer.
	/// </summary>
	public void ResetMoveTimer(string secondsStr) {
		timeLeft = int.Parse(secondsStr);
		timerRunning = timeLeft > 0;
		moveTimerText.Text = timerRunning ? secondsStr : string.Empty;
	}

	public void StopMoveTimer(string message) {
		timerRunning = false;
		moveTimerText.Text = string.Empty;
	}

	public void ShowHideMoveConfirm(string showStr) {
		if (showStr == "1") {
			moveConfirmPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
		} else {
			moveConfirmPanel.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
		}
	}

	/// <summary>
	/// Layout as ChessController.updateBigScoreboard writes it: rank position, rating player, seat,
	/// score (3 digits), kings, alive, rank, points (2 digits), then the capture blocks.
	/// </summary>
	public void UpdateBigScoreboardPlayer(string scoreStr) {
		int row = int.Parse(scoreStr.Substring(0, 1));
		int seat = int.Parse(scoreStr.Substring(2, 1));
		string alive = (scoreStr.Substring(7, 1) == "1") ? "Alive" : "Out";
		bigScoreboardRows[row].Text = "Player " + (seat + 1) + "  Score " + scoreStr.Substring(3, 3) +
			"  Kings " + scoreStr.Substring(6, 1) + "  " + alive + "  Rank " + scoreStr.Substring(8, 1) +
			"  Points " + scoreStr.Substring(9, 2);
	}

	public void ShowBigScoreboard() {
		bigScoreboard.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
	}
}
