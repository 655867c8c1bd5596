// Stand-in for the phone's native side and its online game service, which are not here.
using UnityEngine;

public class UViewController {

	public static void sendMovementType(int type)
	{
		ChessController.Instance.setMovementType((short)type);
	}

	/// <summary>Answers as a phone with no signed-in player.</summary>
	public static void authenticateLocalPlayer()
	{
		ChessController.Instance.viewSendLocalPlayerAuthenticated("");
	}

	public static void joinOnlineTBGame()
	{
		Debug.Log("joinOnlineTBGame: the online game service is not here");
	}

	public static void showLeaderboards()
	{
		Debug.Log("showLeaderboards: the online game service is not here");
	}

	public static void showAchievements()
	{
		Debug.Log("showAchievements: the online game service is not here");
	}

	public static void sendUndoMove()
	{
		Debug.Log("sendUndoMove: the online game service is not here");
	}
}
