/*
 * Starts the TESTLIB checks once, when Unity calls this component's Start.
 */
using UnityEngine;
using Prime31;

public class TESTLIBMANAGER : MonoBehaviour
{
	
	void Start ()
	{
		new TESTLIB();
	}
	
	
	void Update ()
	{
		
	}
}
