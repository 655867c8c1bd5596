using UnityEngine;

public class IntroController : MonoBehaviour {

	public GameObject brilenor;
	public GameObject braindead;
	public GameObject splashpage;
	public GameObject liteIndicator;
	public GameObject soundtrack;
	
	private float startTime;
	private float curTime;
	private float newScale;
	
	/// <summary>
	/// Both flags are compared with "1" and "0" strings, as they arrive in the
	/// SetGotoGameplayImmediate and SetTitlePref callbacks.
	/// </summary>
	private string gotoGameplayImmediate;
	private string showTitleScreen;
	
	void Awake()
	{
		ChessController.Instance.pokeChessController();
	}

	// Use this for initialization
	void Start () {
	
		startTime=Time.time;
		// Defaults to the full intro until SetTitlePref delivers the stored preference.
		showTitleScreen="1";
		ChessController.Instance.getTitleScreenPref();
	}
	
	public void SetGotoGameplayImmediate(string immediatePref)
	{
		gotoGameplayImmediate=immediatePref;
	}
	
	public void SetTitlePref(string titlePref)
	{
		showTitleScreen=titlePref;
		
		Debug.Log("Received Title Pref = "+titlePref);
		
		if (showTitleScreen=="0")
			soundtrack.audio.Stop();
		else
			soundtrack.audio.Play();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Checked every frame, so LoadLevel is requested on each frame until the scene changes.
		if(gotoGameplayImmediate=="1")
		{
			Application.LoadLevel("Scene0");
		}
		if(showTitleScreen=="1")
		{
			// Full intro timeline: brilenor grows over 0-4s and fades out over 3-4s. braindead is
			// hidden until 4.5s, fades in over 4.5-5.5s and fades out over 7.5-8.5s. The splash
			// fades in over 9.4-9.9s, and the setup scene loads after 14s.
			curTime=Time.time-startTime;
			
			newScale=Mathf.SmoothStep(0.7f,0.74f,curTime/4.0f);
			brilenor.transform.localScale=new Vector3(newScale,newScale,newScale);
		
			if(curTime>3.0f)
			{
				brilenor.renderer.material.color=new Color(0.5f,0.5f,0.5f,Mathf.Clamp((4.0f-curTime),0.0f,1.0f));
			}
		
			if(curTime<4.5)
			{
				braindead.renderer.material.color=new Color(0.5f,0.5f,0.5f,0);
			}
		
			if((curTime>=4.5f)&&(curTime<5.5f))
			{
				braindead.renderer.material.color=new Color(0.5f,0.5f,0.5f,Mathf.Clamp((curTime-4.5f),0.0f,1.0f));
			}
			if(curTime>=4.5f)
			{
				newScale=Mathf.SmoothStep(0.8f,0.84f,(curTime-4.5f)/4.0f);
				braindead.transform.localScale=new Vector3(newScale,newScale,newScale);
			}
		
		
			if(curTime>7.5f)
			{
				braindead.renderer.material.color=new Color(0.5f,0.5f,0.5f,Mathf.Clamp((8.5f-curTime),0.0f,1.0f));
			}
		
			if((curTime>=9.4f)&&(curTime<9.9f))
			{
				// Doubling the time makes the fade-in complete in 0.5s: at 9.65s alpha is 0.5.
				splashpage.renderer.material.color=new Color(0.5f,0.5f,0.5f,Mathf.Clamp((curTime-9.4f)*2.0f,0.0f,1.0f));
			}
		
			if(curTime>14.0f)
			{
				Application.LoadLevel("GameSetup");
			}
		}
		else
		{
			// Short intro: brilenor fades out over 1-1.5s, braindead fades in from 1.5s (fully
			// shown at 2.5s) and fades out over 3-3.5s, then the setup scene loads.
			curTime=Time.time-startTime;
			
			if(curTime>1.0f)
			{
				brilenor.renderer.material.color=new Color(0.5f,0.5f,0.5f,Mathf.Clamp((1.5f-curTime)*2.0f,0.0f,1.0f));
			}
		
			if(curTime<1.5)
			{
				braindead.renderer.material.color=new Color(0.5f,0.5f,0.5f,0);
			}
		
			if((curTime>=1.5f)&&(curTime<3.0f))
			{
				braindead.renderer.material.color=new Color(0.5f,0.5f,0.5f,Mathf.Clamp((curTime-1.5f),0.0f,1.0f));
			}
			
			if(curTime>3.0f)
			{
				braindead.renderer.material.color=new Color(0.5f,0.5f,0.5f,Mathf.Clamp((3.5f-curTime)*2.0f,0.0f,1.0f));
			}
			
			if(curTime>3.5f)
			{
				Application.LoadLevel("GameSetup");
			}
		}
		
		
	}
}
