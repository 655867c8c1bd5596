/*
 * Picks one of four sky-and-scenery looks when the scene starts, then moves the camera around the
 * world origin every frame. Start picks a world number at random, or always 3 when
 * Globals.liteIsEnabled is nonzero. It then sets the sky sphere's texture and height, and turns on
 * exactly one scenery object. Update reads Globals.startingGame each frame: while it is false the
 * camera only orbits, and once it is true the camera also rises and tilts.
 */
using UnityEngine;

public class GameSetupCamera : MonoBehaviour
{
	public Texture	fireWorld;
	public Texture	waterWorld;
	public Texture	energyWorld;
	public Texture	naturalWorld;
	
	public Transform	skySphere;
	
	public GameObject	energyBeam;
	public GameObject	fireLight;
	public GameObject	ocean;
	public GameObject	grassTerrain;
	
	// Use this for initialization
	void Start()
	{
		int		worldNum;
		
		if (Globals.liteIsEnabled == 0)
		{
			// With int arguments Random.Range leaves out the upper bound, so this gives 0 to 3,
			// one value for each switch case.
			worldNum = Random.Range(0, 4);
		}
		else
		{
			worldNum = 3;
		}

Debug.Log("World picked = " + worldNum);
		// Every case sets all four scenery objects, so whatever their state in the scene, only the
		// chosen one ends up active.
		switch (worldNum)
		{
			case 0:
				skySphere.renderer.material.mainTexture = energyWorld;
				skySphere.transform.position = new Vector3(0, -13, 0);
				energyBeam.SetActive(true);
				fireLight.SetActive(false);
				ocean.SetActive(false);
				grassTerrain.SetActive(false);
				break;
		
			case 1:
				skySphere.renderer.material.mainTexture = waterWorld;
				skySphere.transform.position = new Vector3(0, -2, 0);
				energyBeam.SetActive(false);
				fireLight.SetActive(false);
				ocean.SetActive(true);
				grassTerrain.SetActive(false);
				break;
			
			case 2:
				skySphere.renderer.material.mainTexture = naturalWorld;
				skySphere.transform.position = new Vector3(0, -5, 0);
				energyBeam.SetActive(false);
				fireLight.SetActive(false);
				ocean.SetActive(false);
				grassTerrain.SetActive(true);
				break;
		
			case 3:
				skySphere.renderer.material.mainTexture = fireWorld;
				skySphere.transform.position = new Vector3(0, -10, 0);
				energyBeam.SetActive(false);
				fireLight.SetActive(true);
				ocean.SetActive(false);
				grassTerrain.SetActive(false);
				break;
		}
		 
	}
	
	// Update is called once per frame
	void Update()
	{
		if (!Globals.startingGame)
		{
			// Orbits the vertical axis through the origin at 80/50 = 1.6 degrees per second.
			transform.RotateAround(Vector3.zero, Vector3.up, Time.deltaTime * 80 / 50);
		}
		else
		{
			// When the game is starting, the camera climbs 1.2 units per second and pitches 1.8
			// degrees per second while keeping the same orbit.
			transform.position = new Vector3(transform.position.x, transform.position.y + (Time.deltaTime * 1.2f), transform.position.z);
			transform.Rotate(Time.deltaTime * 90 / 50, 0, 0);
			transform.RotateAround(Vector3.zero, Vector3.up, Time.deltaTime * 80 / 50);
		}
	}
}
