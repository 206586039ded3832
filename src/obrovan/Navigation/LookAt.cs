/*
 * Turns this object to face the camera manager's transform every frame, and keeps any Euler angle
 * whose freeze flag is set at its previous value.
 */
using UnityEngine;

public class LookAt : MonoBehaviour
{
    public bool freezeXRotation;
    public bool freezeYRotation;
    public bool freezeZRotation;
    CameraManager cam;

    void Start()
    {
        cam = BaseApplication.GetInstance().CameraMgr;
    }

    // Update is called once per frame
    void Update()
    {
        // The angles are saved before LookAt so that frozen axes can be restored afterwards.
        Vector3 oldRotation = transform.eulerAngles;
        transform.LookAt(cam.transform);
        Vector3 newRotation = transform.eulerAngles;

        if (freezeXRotation)
        {
            newRotation.x = oldRotation.x;
        }
        if (freezeYRotation)
        {
            newRotation.y = oldRotation.y;
        }
        if (freezeZRotation)
        {
            newRotation.z = oldRotation.z;
        }

        transform.eulerAngles = newRotation;
    }
}
