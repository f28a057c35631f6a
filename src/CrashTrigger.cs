/*
 * Crashes any Car that enters this trigger and has not crashed yet.
 */
using UnityEngine;

public class CrashTrigger : MonoBehaviour
{
	private void OnTriggerEnter(Collider collider)
	{
		Car car = collider.GetComponent<Car>();
		if (car == null || car.HasCrashed)
			return;

		car.Crash(0.0f);
	}
}
