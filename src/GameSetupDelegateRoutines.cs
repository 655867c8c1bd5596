/*
 * Handles string messages for game setup: most are passed on to the Globals component on
 * globalObj, and settings are parsed into static Globals fields. DoDeathKnell starts a two-second
 * wait that Update checks each frame. When the wait ends, Update tells ChessController.Instance
 * that animations are complete.
 */
using UnityEngine;

public class GameSetupDelegateRoutines : MonoBehaviour
{
	public GameObject			globalObj;
	
	/// <summary>
	/// 1 while the death-knell wait is running, 0 otherwise; DoDeathKnell sets it and Update clears
	/// it.
	/// </summary>
	private int					deathKnellState;
	private float				deathKnellStartTime;
	private float				deathKnellDeltaTime;
	
	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
		if (deathKnellState == 1)
		{
			deathKnellDeltaTime = Time.time - deathKnellStartTime;
			if (deathKnellDeltaTime > 2.0f)		// animation is two seconds, let it run its course...
			{
				// Clearing the state before notifying means animationsComplete fires once for each
				// wait.
				deathKnellState = 0;
				// notify controller
				ChessController.Instance.animationsComplete();
			}
		}
	}
	
	public void DestroyGraveyards()
	{
		globalObj.GetComponent<Globals>().DestroyGraveyards();
	}
	
	public void EnablePiece(string piece)
	{
		// Enable Piece (pass true to ignore Hider comp)
		globalObj.GetComponent<Globals>().GEnablePiece(piece, false); 
	}
	
	public void ChangePieceTo(string pieceTypeStr)
	{
		globalObj.GetComponent<Globals>().ChangePieceTo(pieceTypeStr);
	}
	
	public void TargetPieces(string targetList)
	{
	}
	
	public void SetupTarget(string message)
	{
	}
	
	public void RemoveAllTargets(string message)
	{
	}
	
	public void UntargetAllPieces(string message)
	{
	}
	
	public void AddGraveyardPiece(string message)
	{
		globalObj.GetComponent<Globals>().AddGraveyardPiece(message);
	}
	
	/// <summary>
	/// kingPosStr is not read here, and calling again while a wait is running restarts the two
	/// seconds.
	/// </summary>
	public void DoDeathKnell(string kingPosStr)
	{
		deathKnellState = 1;
		deathKnellStartTime = Time.time;
	}
	
	public void SetGameQuality(string qualStr)
	{
		// Any string other than "0" selects "Beautiful".
		if (qualStr == "0")		// fastest
		{
			globalObj.GetComponent<Globals>().setQualityLevel("Fastest");		// in Globals.cs
		}
		else
		{
			globalObj.GetComponent<Globals>().setQualityLevel("Beautiful");
		}
	}
	
	public void SetPieceQuality(string qString)
	{
		// int.Parse throws on non-numeric text, which leaves pieceQuality as it was and skips the
		// mesh update.
		Globals.pieceQuality = int.Parse(qString);
		globalObj.GetComponent<Globals>().ChangeAllPiecesMeshQuality();			// in Globals.cs
	}
	
	public void SetShowEnvEffects(string eString)
	{
		Globals.envEffects = int.Parse(eString);
	}
	
	public void SetMusicVol(string vString)
	{
		Globals.musicVol = float.Parse(vString);
		
		// The soundtrack plays at a quarter of musicVol, so 1.0 gives a volume of 0.25.
		GameObject.Find("Soundtrack").audio.volume = 0.25f * Globals.musicVol;
	}
	
	public void SetSFXVol(string vString)
	{
		Globals.sfxVol = float.Parse(vString);
	}

}
