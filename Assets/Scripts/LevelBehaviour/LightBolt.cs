/*
 * Slides the bolt from StartPos to TargetPos over Timer seconds. Each frame it jitters every child
 * up to 0.2 units around its starting local position, and it destroys itself on arrival.
 */
using UnityEngine;

public class LightBolt : MonoBehaviour {

    public Vector3 TargetPos;
    public Vector3 StartPos;
    public float Timer = 1.0f;
    public Transform Tr;

    private float _time = 0;

    private Vector3[] _arrayPosBolts;

    void Start () {
        Tr = transform;
        _arrayPosBolts = new Vector3[Tr.childCount];
        for (int i = 0; i < Tr.childCount; i++) {
            _arrayPosBolts[i] = Tr.GetChild(i).localPosition;
        }
	}
	
	void Update () {
        if (_time <= Timer) {
            _time += Time.deltaTime;
            _time = Mathf.Clamp(_time, 0, Timer);
            
            Tr.localPosition = Vector3.Lerp(StartPos, TargetPos, _time / Timer);
            for (int i = 0; i < Tr.childCount; i++) {
                Tr.GetChild(i).localPosition =_arrayPosBolts[i] + Random.insideUnitSphere * 0.2f;
            }
            // Clamping makes _time land exactly on Timer, so this equality holds on the final
            // frame.
            if (_time == Timer) {
                Destroy(gameObject);
            }
        }
	}
}
