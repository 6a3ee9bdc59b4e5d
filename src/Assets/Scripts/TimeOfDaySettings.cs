using UnityEngine;

//one preset of the time of day (0 - day, 1 - sunset, 2 - night, 3 - sunrise), blended by controls.SetTimeOfTheDay and SetMaterialsByTimeOfDay
[System.Serializable]
public class TimeOfDaySettings
{
	public float lightIntensity;
	public Color lightColor;
	public Color environmentColor;
	public Color fogColor;
	public float materialOpacityMultiplier;

	public TimeOfDaySettings(float lightIntensity, Color lightColor, Color environmentColor, Color fogColor, float materialOpacityMultiplier)
	{
		this.lightIntensity = lightIntensity;
		this.lightColor = lightColor;
		this.environmentColor = environmentColor;
		this.fogColor = fogColor;
		this.materialOpacityMultiplier = materialOpacityMultiplier;
	}
}
