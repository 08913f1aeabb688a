/*
 * Holds a GameObject reference m_sp; its Start and Update have empty bodies.
 */
using UnityEngine;

public class cTest : MonoBehaviour 
{
	public GameObject m_sp;
	
	void Start () 
	{	
	}

	void Update () 
	{
	}
	
}
