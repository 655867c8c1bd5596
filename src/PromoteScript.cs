/*
 * Shows four scene objects named Promote0 to Promote3 in a row above a board square and hides them
 * again. PresentPromotion positions and enables them, and DismissPromotion disables them in place.
 */
using UnityEngine;

public class PromoteScript : MonoBehaviour {
	
	// Use this for initialization
	
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
	public void PresentPromotion(string promoteStr)
	{
	    GameObject p0=GameObject.Find("Promote0");
	    GameObject p1=GameObject.Find("Promote1");
	    GameObject p2=GameObject.Find("Promote2");
	    GameObject p3=GameObject.Find("Promote3");
	    Vector2 coord=new Vector2();
	    // Characters 1–2 hold x and characters 3–4 hold y, so "A0304" gives (3, 4). Input shorter
	    // than five characters or non-numeric digits throws.
	    coord.x=float.Parse(promoteStr.Substring(1,2));
	    coord.y=float.Parse(promoteStr.Substring(3,2));
	    Vector3 targetPoint=Globals.xyToPosition(coord);
	    // Centres the row on the square: four pieces 0.8 apart, from x−1.2 to x+1.2, at height
	    // 1.3.
	    p0.transform.position=new Vector3(targetPoint.x-1.2f,1.3f,targetPoint.z);
	    p1.transform.position=new Vector3(targetPoint.x-0.4f,1.3f,targetPoint.z);
	    p2.transform.position=new Vector3(targetPoint.x+0.4f,1.3f,targetPoint.z);
	    p3.transform.position=new Vector3(targetPoint.x+1.2f,1.3f,targetPoint.z);
	    p0.renderer.enabled=true;
	    p0.collider.enabled=true;
	    p1.renderer.enabled=true;
	    p1.collider.enabled=true;
	    p2.renderer.enabled=true;
	    p2.collider.enabled=true;
	    p3.renderer.enabled=true;
	    p3.collider.enabled=true;
	}
	public void DismissPromotion(string message)
	{
	    GameObject p0=GameObject.Find("Promote0");
	    GameObject p1=GameObject.Find("Promote1");
	    GameObject p2=GameObject.Find("Promote2");
	    GameObject p3=GameObject.Find("Promote3");
	    // Turning off the colliders as well as the renderers stops hidden pieces from receiving
	    // physics hits.
	    p0.renderer.enabled=false;
	    p0.collider.enabled=false;
	    p1.renderer.enabled=false;
	    p1.collider.enabled=false;
	    p2.renderer.enabled=false;
	    p2.collider.enabled=false;
	    p3.renderer.enabled=false;
	    p3.collider.enabled=false;
	}
}
