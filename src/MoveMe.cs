/*
 * Moves its object in local space with WASD at speed units per second: W/S along forward and A/D
 * sideways.
 */
using UnityEngine;




public class MoveMe : MonoBehaviour

{
    public float speed = 1.0f;

	// Use this for initialization

	void Start ()

	{

	}



	// Update is called once per frame

	void Update ()

	{



        if ( Input.GetKey(KeyCode.W))

        {

            transform.Translate(Vector3.forward * Time.deltaTime* speed);

        }



        if (Input.GetKey(KeyCode.S))

        {

            transform.Translate(-Vector3.forward * Time.deltaTime * speed);

        }



        // Keys are checked independently, so opposite keys cancel out and diagonals move at about
        // 1.41 times speed.
        if (Input.GetKey(KeyCode.A))

        {

            transform.Translate(Vector3.left * Time.deltaTime * speed);

        }



        if (Input.GetKey(KeyCode.D))

        {

            transform.Translate(-Vector3.left * Time.deltaTime * speed);

        }



    }
}
