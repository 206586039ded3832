/*
 * Drives a UI Slider that reports its value only while touched, and fills altitude and distance
 * labels found by name. Awake hides the object, so showSlider must run before it appears;
 * TouchDown and TouchUp set the flag that getTouchValue reads.
 */
using UnityEngine.UI;
using UnityEngine;

public class SliderScript : MonoBehaviour
{
	private Slider slider;
	private Text altitudeLabel;
	private Text distanceLabel;
	private bool isSliding;

	// Use this for initialization
	void Awake ()
	{
		slider = GetComponent<Slider>();
		altitudeLabel = GameObject.Find("Altitude").gameObject.GetComponent<Text>();
		distanceLabel = GameObject.Find("Distance").gameObject.GetComponent<Text>();
		hideSlider();
	}

	public void TouchDown()
	{
		isSliding = true;
	}

	public void TouchUp()
	{
		isSliding = false;
	}

	public float getTouchValue()
	{
		if(isSliding)
		{
			return slider.value;
		}
		else
		{
			// -1 tells callers no touch is active.
			return -1f;
		}
	}

	public void setValue(float newValue)
	{
		slider.value = newValue;
	}

	public void setAltitude(int altitude)
	{
		altitudeLabel.text = altitude + "m";
	}

	public void setDistance(float distance)
	{
		// Keeps one decimal place, so 3.46 rounds to 3.5 before the Km unit is appended.
		distanceLabel.text = distance.ToString("0.0") + " Km";
	}

	public void showSlider()
	{
		gameObject.SetActive(true);
	}

	public void hideSlider()
	{
		gameObject.SetActive(false);
	}
}
