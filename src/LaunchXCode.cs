using UnityEngine;

/// <summary>
/// Save slot entry points. Every method here is an empty body.
/// </summary>
public class LaunchXCode {

	public static void getSaveGameNames()
	{
	}

	public static void saveGameInSlot(int gameSlot)
	{
	}

	public static void loadGameInSlot(int gameSlot)
	{
	}
}
