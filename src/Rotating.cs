/*
 * Spins its object each frame at a per-axis rate. It can also snap the object to a fixed local
 * spot when its collider's bounds lie outside the main camera's view.
 */
using UnityEngine;

public class Rotating : MonoBehaviour
{
    public Vector3 speed = Vector3.zero;

    public void moveTillVisible()
    {

        Plane[] planes = GeometryUtility.CalculateFrustumPlanes(GameCamera.mainCamera);
        if (GetComponent<Collider>() != null && !GeometryUtility.TestPlanesAABB(planes, GetComponent<Collider>().bounds))
        {
            transform.localPosition = new Vector3(0.4f, 0.0f, -2.5f);
        }
    }

    void Update() 
    {
        // speed is in degrees per second for each axis, and multiplying by Time.deltaTime keeps
        // the spin rate the same at any frame rate.
        transform.Rotate(speed * Time.deltaTime, Space.Self);
    }
}
