/*
 * Spins its object clockwise in 45° steps, taking one step each time more than tempo seconds have
 * passed since the last.
 */
using UnityEngine;

public class Loader : MonoBehaviour
{

    public float tempo = .5f;

    float lastTurnTime;
    private void Update()
    {
        if (Time.time - lastTurnTime > tempo)
        {
            lastTurnTime = Time.time;
            var rot = transform.localEulerAngles;
            rot.z -= 45f;
            transform.localEulerAngles = rot;
        }
    }
}
