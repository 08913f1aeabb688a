/*
 * Each 2D trigger entry adds a point and flags the score sound for cMain.
 */
using UnityEngine;

public class cCollidePath : MonoBehaviour 
{
	void OnTriggerEnter2D(Collider2D other)
	{
		cGlobal.score++;
		cGlobal.needPlayTakeScoreSound = true;
	}
}
