using UnityEngine;

/// <summary>
/// Indicateur d'attente : fait tourner son élément tant qu'il est présent.
/// </summary>
public class RotationLoader : MonoBehaviour
{
    public float speed = 180f;     ///< degrés par seconde

    private void Update()
    {
        var rot = transform.localEulerAngles;
        rot.z -= speed * Time.deltaTime;
        transform.localEulerAngles = rot;
    }
}
