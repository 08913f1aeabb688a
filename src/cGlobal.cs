/*
 * Static state shared between the trigger scripts and cMain, which reads and resets it.
 */
using UnityEngine;

public class cGlobal : MonoBehaviour 
{
	public static int score = 0;
	public static bool isStrikeTube = false;
	public static bool needPlayTakeScoreSound = false;
}
