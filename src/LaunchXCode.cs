using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Save slot entry points. Games are kept as files under Application.persistentDataPath, one per
/// slot: the date, then the lines ChessController.getSavedGame gives.
/// </summary>
public class LaunchXCode {

	/// <summary>
	/// Answers through SetGameSlotName for each of the five slots; an empty slot has turn 0.
	/// </summary>
	public static void getSaveGameNames()
	{
		for (short slot = 0; slot < 5; slot++) {
			if (File.Exists(slotFile(slot))) {
				string[] lines = File.ReadAllLines(slotFile(slot));
				ChessController.Instance.viewSendSavedGameDateTime(lines[0], short.Parse(lines[1].Substring(0, 2)), short.Parse(lines[1].Substring(2, 3)), lines[1].Substring(5, 1) == "1", slot);
			} else {
				ChessController.Instance.viewSendSavedGameDateTime(string.Empty, 0, 0, false, slot);
			}
		}
	}

	public static void saveGameInSlot(int gameSlot)
	{
		List<string> lines = ChessController.Instance.getSavedGame();
		lines.Insert(0, DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllLines(slotFile(gameSlot), lines);
	}

	public static void loadGameInSlot(int gameSlot)
	{
		List<string> lines = new List<string>(File.ReadAllLines(slotFile(gameSlot)));
		lines.RemoveAt(0);
		ChessController.Instance.loadSavedGame(lines);
	}

	private static string slotFile(int gameSlot)
	{
		return Path.Combine(Application.persistentDataPath, "game" + gameSlot.ToString() + ".txt");
	}
}
