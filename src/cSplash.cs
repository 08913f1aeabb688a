/*
 * Counts down three seconds of frame time, then loads the scene named test.
 */
using UnityEngine;

public class cSplash : MonoBehaviour 
{
	private float m_time = 3;
	
	private void Update()
	{
		m_time -= Time.deltaTime;
		if (m_time <= 0)
			Application.LoadLevel("test");
	}
}
