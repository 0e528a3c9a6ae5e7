/*
 * Spins the minigun barrels about their local z axis. A spin-up timer rises while firing and falls
 * otherwise, clamped to 0..SpinUpTime. The rotation rate scales linearly with that timer up to
 * MaxSpinRate degrees per second.
 */
using UnityEngine;

public class MinigunBarrelSpin : MonoBehaviour {

    public GameObject Barrels;
    public bool isFiring;
    public float MaxSpinRate = 1500;
    public float SpinUpTime = 2.0f;

    private float SpinUpTimer = 0;
    private float theta = 0;

	void Start () {
	
	}
	
	void Update () {

        if (isFiring)
        {
            SpinUpTimer = Mathf.Clamp(SpinUpTimer + Time.deltaTime, 0, SpinUpTime);
        }
        else
        {
            SpinUpTimer = Mathf.Clamp(SpinUpTimer - Time.deltaTime, 0, SpinUpTime);
        }

        theta = (SpinUpTimer / SpinUpTime)* MaxSpinRate * Time.deltaTime;

        Barrels.transform.Rotate(0, 0, theta);
	}

}
