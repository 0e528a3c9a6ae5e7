using UnityEngine;

/// <summary>
/// Spins the planet about its local up axis at rotateSpeed degrees per second.
/// </summary>
public class CombinedExplorePlanetAutoRotateModel : MonoBehaviour
{
    public float rotateSpeed = 10f;

    // Update is called once per frame
    void Update()
    {
        //rotate
        this.transform.Rotate(Vector3.up * Time.deltaTime * rotateSpeed);
    }
}
