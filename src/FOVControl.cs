/*
 * Steps the camera's field of view by FOVStep between MinFOV and MaxFOV from UI buttons. When a
 * step hits a limit, it clamps there and disables that button. ResetFOV restores the value read in
 * Start. Calls made before Start do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class FOVControl : MonoBehaviour
{
	public float MinFOV;
	public float MaxFOV;
	public float FOVStep;

	public Button IncreaseButton;
	public Button DecreaseButton;

	float defaultFOV;
	
	Camera camera;

	// Use this for initialization
	void Start ()
	{
		camera = GetComponent<Camera>();

		defaultFOV = camera.fieldOfView;
	}

	public void ResetFOV()
	{
		if (camera != null)
		{
			camera.fieldOfView = defaultFOV;

			IncreaseButton.interactable = true;

			DecreaseButton.interactable = true;
		}
	}

	public void IncreaseFOV()
	{
		if (camera != null)
		{
			// FOV 60, step 5 and max 62 give 65, which is clamped to 62 and turns Increase off.
			camera.fieldOfView += FOVStep;

			if (camera.fieldOfView >= MaxFOV)
			{
				camera.fieldOfView = MaxFOV;
				
				IncreaseButton.interactable = false;
			}

			DecreaseButton.interactable = true;
		}
	}

	public void DecreaseFOV()
	{
		if (camera != null)
		{
			camera.fieldOfView -= FOVStep;

			if (camera.fieldOfView <= MinFOV)
			{
				camera.fieldOfView = MinFOV;

				DecreaseButton.interactable = false;
			}

			IncreaseButton.interactable = true;
		}
	}
}
