/*
 * Turns the object deltaY degrees about Z each frame, unscaled by time.
 */
using UnityEngine;

public class RotateOverTime : MonoBehaviour
{
    public float deltaY = 0.3f;
	void Update ()
    {
        transform.eulerAngles += Vector3.forward* deltaY;
    }
}
