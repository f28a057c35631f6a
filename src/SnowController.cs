/*
 * Keeps the snow object at a set height over the main camera's horizontal position and leads it by
 * the camera's velocity. It raises the snow further once the player car has crashed.
 */
using UnityEngine;

public class SnowController : MonoBehaviour 
{
	public Transform snowMain;
	public float snowHeight = 20.0f;
	public float snowCamDist = 20.0f;
	public float snowExtraHeight = 10.0f;

	Vector3 lastCamPos;
	public float extrapolationFact = 1.0f;	// simple damping

	void Start()
	{
		// No earlier camera position exists yet, so no velocity is extrapolated.
		MoveSnow(false);
	}

	void MoveSnow(bool useDamping)
	{
		Transform t = GameCamera.mainCamera.transform;
		Vector3 pos = t.position;
		pos.y = snowHeight;
		
		if ( useDamping && Time.deltaTime > 0.0f )
		{
			// Example: the camera moves 2 units in 0.02 s, which is 100 units per second; with
			// extrapolationFact 1, the snow is placed 100 units ahead.
			var camVelocity = (t.position - lastCamPos) / Time.deltaTime;
			camVelocity.y = 0.0f;
			pos += camVelocity * extrapolationFact;
		}
		
		if ( PlayerCar.active != null && PlayerCar.active.car.HasCrashed )
			pos.y += snowExtraHeight;
		
		// Stored after use so that next frame's velocity measures only this frame's movement.
		lastCamPos = t.position;
		snowMain.position = pos;
	}
	
	void LateUpdate()
	{
		MoveSnow(true);
	}
}
