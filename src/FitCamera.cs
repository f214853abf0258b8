using UnityEngine;

/// <summary>
/// Sets the main camera so that a given width in world units fills the screen width, with the
/// bottom edge of the view at y 0.
/// </summary>
public class FitCamera : MonoBehaviour
{
    public float widthToBeSeen;
    public float heightToBeSeen;

    public void SetupScreenAndCamera(float width)
    {
        Camera camera = Camera.main;
        widthToBeSeen = width;
        heightToBeSeen = width / camera.aspect;
        camera.orthographic = true;
        camera.orthographicSize = heightToBeSeen / 2f;
        camera.transform.position = new Vector3(0, heightToBeSeen / 2f, camera.transform.position.z);
    }
}
