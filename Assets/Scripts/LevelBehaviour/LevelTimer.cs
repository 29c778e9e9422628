/*
 * Holds a TimerPeriod of one second by default; its methods are empty.
 */
using UnityEngine;
public class LevelTimer {

    public float TimerPeriod = 1.0f;

    void Start () {
	
	}
	
	void Update () {
	
	}
}
