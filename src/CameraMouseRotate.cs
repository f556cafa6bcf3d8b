/*
 * Keeps the camera looking at a target while sliding it sideways each frame, roughly orbiting it.
 */
using UnityEngine;

public class CameraMouseRotate : MonoBehaviour 
{
    
    // Use this for initialization
    void Start ()
    {
	
	}

    public float RotationSpeed = 1;
    public Transform target;
    bool mLeft= true;

    // Update is called once per frame
    void Update ()
    {
        this.transform.LookAt(target);

        if (Input.GetAxis("Mouse X") > 0)
        {
            mLeft = true;
        }

        if (Input.GetAxis("Mouse X") < 0)
        {
            mLeft = false;
        }

        // Zero mouse movement keeps the last direction, so the drift never stops; a rightward move
        // slides left and a leftward move slides right.
        if(mLeft)
        {
            transform.Translate(Vector3.left * RotationSpeed * Time.deltaTime);
        }
        else
        {
            transform.Translate(Vector3.right * RotationSpeed * Time.deltaTime);
        }
    }
}
