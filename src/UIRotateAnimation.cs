/*
 * Spins this object about its Z axis, one full turn every rotateSpeed seconds, clockwise when
 * rotateClockwise is set.
 */
using UnityEngine;

public class UIRotateAnimation : MonoBehaviour {
    [SerializeField]
    private bool rotateClockwise;

    [SerializeField]
    private float rotateSpeed;
    // Use this for initialization
    void Start () {
        // A non-positive speed becomes 1, which avoids dividing by zero in Update; a speed of 2
        // gives 180 degrees per second.
        rotateSpeed = rotateSpeed <= 0 ? 1 : rotateSpeed;
    }
	
	// Update is called once per frame
	public  void Update () {
	    if (rotateClockwise)
	    {
	        transform.Rotate(new Vector3(0, 0, -Time.deltaTime * 360 / rotateSpeed));
	    }
	    else
	    {
	        transform.Rotate(new Vector3(0, 0, Time.deltaTime * 360 / rotateSpeed));
	    }

	}
}
