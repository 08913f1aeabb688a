/*
 * Any 2D trigger entry sets the shared tube-hit flag, which makes cMain end play.
 */
using UnityEngine;

public class cCollideTube : MonoBehaviour 
{
	void OnTriggerEnter2D(Collider2D other)
	{
		cGlobal.isStrikeTube = true;
	}
}
