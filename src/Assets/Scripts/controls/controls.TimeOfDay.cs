/*
 * Runs a looping day cycle and the weather for the scene. A time value in [0,4) indexes four
 * presets in timeOfDaySettingsArray: the integer part picks a preset and the fraction blends
 * toward the next one, with 3 wrapping to 0. TimeOfTheDayCoroutine advances the time, applies
 * light, ambient and fog through SetTimeOfTheDay, eases materials each frame until they settle,
 * and fires light events when IsTimeToLight or IsTimeToInsideLight flips. SetMaterialsByTimeOfDay
 * stores TimeOfDayLightnessMultiplier, which SedimentControl reads to scale precipitation.
 * SedimentControl writes noise, which SetFogDistance reuses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
public partial class controls : MonoBehaviour, IDataPersistence {

    /// <summary>
    /// Returns true while any material's value before this step is more than 0.05 from its target,
    /// so the caller can keep stepping until it returns false. timeOfTheDay must lie in [0,4),
    /// because 4 or more would index past the four presets.
    /// </summary>
    private bool SetMaterialsByTimeOfDay(float timeOfTheDay, bool setSkyboxMaterial) {

        float t = timeOfTheDay % 1f;

        int from_preset = (int)Mathf.Floor(timeOfTheDay);
        // Example: 3.25 gives from_preset 3, to_preset 0 and t 0.25, so the result lies a quarter
        // of the way from the last preset back to the first.
        int to_preset = (int)((from_preset == 3) ? 0 : from_preset + 1);

        bool anythingChanged = false;

        float timeCheckMult;

        //lightness multiplier
        float lightness_multiplier = Mathf.Lerp(timeOfDaySettingsArray[from_preset].materialOpacityMultiplier, timeOfDaySettingsArray[to_preset].materialOpacityMultiplier, t);
        TimeOfDayLightnessMultiplier = lightness_multiplier;

        float lerp_multiplier;
        // A factor of 1 snaps every material straight to its target. Otherwise each call moves it
        // 4×deltaTime of the remaining gap, about 0.067 per frame at 60 fps.
        if (setSkyboxMaterial) lerp_multiplier = 1;
        else lerp_multiplier = Time.deltaTime * 4f;

        for (int i = 0; i < MaterialChangedByTimeofDay.Length; i++) {

            timeCheckMult = 0;
            // Materials flagged needToSwitchOnOff get a zero target unless their light-time check
            // passes. timeCheckType 0 uses the station check, and any other value uses the
            // inside-light check.
            if (MaterialChangedByTimeofDay[i].needToSwitchOnOff) {
                if (MaterialChangedByTimeofDay[i].timeCheckType == 0) {
                    if (IsTimeToStationLight()) {
                        timeCheckMult = lightness_multiplier;
                    }                     
                } else {
                    if (IsTimeToStationInsideLight()) {
                        timeCheckMult = lightness_multiplier;
                    }                   
                }
            }
            else {
                timeCheckMult = lightness_multiplier;
            }
            

            if (MaterialChangedByTimeofDay[i].paramToChangeType == 0) {
                //change lightness

                //target value for  change
                float transform_lightness = MaterialChangedByTimeofDay[i].Opacity * timeCheckMult;
                //current value
                float current_lightness = MaterialChangedByTimeofDay[i].material.GetFloat(_Opacity);
                float lerp_result_lightness = Mathf.Lerp(current_lightness, transform_lightness, lerp_multiplier);
                MaterialChangedByTimeofDay[i].material.SetFloat(_Opacity, lerp_result_lightness);

                // The gap is measured before this step, so a change is still reported on the frame
                // that finally closes the last 0.05.
                if (Mathf.Abs(transform_lightness - current_lightness) > 0.05f) anythingChanged = true;

                //disable from render when lightness currently is 0
                if (lerp_result_lightness < 0.01f) {
                    //turning off
                    if (MaterialChangedByTimeofDay[i].material.GetShaderPassEnabled("Always")) {
                        MaterialChangedByTimeofDay[i].material.SetShaderPassEnabled("Always", false);

                    }
                }
                else {
                    //turning on
                    if (!MaterialChangedByTimeofDay[i].material.GetShaderPassEnabled("Always"))
                        MaterialChangedByTimeofDay[i].material.SetShaderPassEnabled("Always", true);
                }
            }
            else {
                //change emmission intensity

                //target value for  change
                Color transform_color = MaterialChangedByTimeofDay[i].Emission*timeCheckMult;
                //current value
                Color current_color = MaterialChangedByTimeofDay[i].material.GetColor(_Emission);
                Color lerp_result_color = Color.Lerp(current_color, transform_color, lerp_multiplier);
                MaterialChangedByTimeofDay[i].material.SetColor(_Emission, lerp_result_color);
                // Whether emission has settled is judged on the red channel alone.
                if (Mathf.Abs(transform_color.r - current_color.r) > 0.05f) anythingChanged = true;                 
            }
        }

        return anythingChanged;
    }

    /// <summary>
    /// Uses the same fog-end formula as SedimentControl, but only in sediment mode 1 and with the
    /// last stored noise. Example: underground 10 gives x 50, so fog ends between 370 and 650.
    /// </summary>
    public void SetFogDistance()
    {
        if (sediment_mode_value == 1) 
        {
            float x = (cameracontrol.underground* 5);
            RenderSettings.fogEndDistance = Mathf.Lerp(320 + x, 600 + x, noise);
        }
    }

    IEnumerator SedimentControl() {
        WaitForSeconds waitTime = new WaitForSeconds(1f);

        // The Sediment component is added a frame after start, and another frame passes before it
        // is used.
        if (sediment == null) {
            yield return null;
            bool iswinter = season == 2;
            sediment = gameObject.AddComponent<Sediment>();
            sediment.isWinter = iswinter;
            yield return null;
        }

        // Random noise offsets are drawn only for a fresh start, so a loaded save keeps its
        // offsets and continues the same weather pattern.
        if (!loadedFromSave) {
            offsetX = Random.Range(0, 1000);
            offsetY = Random.Range(0, 1000);

            offsetXRain = Random.Range(0, 1000);
            offsetYRain = Random.Range(0, 1000);
        }

        float contrastCenter = .3f;

        Vector3 soundPos = Vector3.zero;

        // A higher centre raises the raw noise needed for any rain. Rain reaches 0 below centre −
        // centre/7, which is about 0.386 for 0.45 and about 0.257 for 0.3.
        switch (season) {
            case 0:
                contrastCenter = .45f;
                break;
            case 1:
                contrastCenter = .3f;
                break;
            case 2:
                contrastCenter = .33f;
                break;
            case 3:
                contrastCenter = .4f;
                break;
        }

        Color dirLightLightningColor = new Color(0.54f, 0.87f, 1f);

        while (true) {

            noise = Mathf.PerlinNoise(Time.time * .0035f + offsetX, offsetY);
            // Stretches the slowly drifting noise fivefold around 0.5, so raw values of 0.4–0.6
            // span the full 0–1. Example: 0.56 becomes 0.8.
            noise = Mathf.Clamp01(.5f + ((noise - .5f) * 5));

            RenderSettings.fogStartDistance = Mathf.Lerp(50, 100, noise);

            float x = cameracontrol.underground * 5;
            RenderSettings.fogEndDistance = Mathf.Lerp(320 + x, 600 + x, noise);

            float rain = Mathf.PerlinNoise(Time.time * .002f + offsetXRain, offsetYRain);
            rain = Mathf.Clamp01(contrastCenter + (rain - contrastCenter) * 7);

            // Equals 1 while noise is 0.5 or less, which is the nearer-fog half, and falls to 0 at
            // noise 1. Example: 0.75 gives 0.5.
            float abs_noise = 1-Mathf.Clamp01(noise - .5f)*2;

            // Ranges from 1 at a lightness multiplier of 0 down to 0.5 at a multiplier of 1, so
            // precipitation is halved in the brightest light.
            float time_of_day_mult = 1 - (TimeOfDayLightnessMultiplier * .5f);

            // Precipitation needs both dense-enough fog and rain, because the smaller of the two
            // wins.
            float result_weather_mult = Mathf.Min(abs_noise, rain)* time_of_day_mult;



            sediment.opacityMult = result_weather_mult;
            if (result_weather_mult <0.01f) {
                if (sediment.sedimentEnabled) {
                    sediment.disableSediment();
                }
            } else {
                if (!sediment.sedimentEnabled) {
                    sediment.enableSediment();
                }
                //add lightning

                if (!sediment.isWinter && Random.value > .98f && result_weather_mult > .1f) {

                    // These values are kept so each flash can return to the sun's pre-storm state.
                    Color dirLightColor = dirLight.color;
                    float dirLightIntensity = dirLight.intensity;
                    
                    // The integer upper bound is exclusive, so there are 1 to 3 flashes.
                    int numOfLighning = Random.Range(1, 4);
                    for (int light = 0; light < numOfLighning; light++) {
                        float dirLightLightningIntensity = dirLightIntensity * Random.Range(1.2f, 1.9f);
                        float anim = 0;
                        // Each frame blends from the current light toward the target with a
                        // growing factor, so the flash rises in about 1/12 s. The exact values are
                        // set afterwards.
                        while(anim <1f) {
                            anim += Time.deltaTime * 12;
                            dirLight.color = Color.Lerp(dirLight.color, dirLightLightningColor, anim);
                            dirLight.intensity = Mathf.Lerp(dirLight.intensity, dirLightLightningIntensity, anim);
                            yield return null;
                        }
                        dirLight.color = dirLightLightningColor;
                        dirLight.intensity = dirLightLightningIntensity;
                        yield return null;
                        anim = 0;
                        // The fade back takes about 1/9 s and then restores the stored colour and
                        // intensity exactly.
                        while (anim < 1f) {
                            anim += Time.deltaTime * 9;
                            dirLight.color = Color.Lerp(dirLight.color, dirLightColor, anim);
                            dirLight.intensity = Mathf.Lerp(dirLight.intensity, dirLightIntensity, anim);
                            yield return null;
                        }
                        yield return null;
                        dirLight.color = dirLightColor;
                        dirLight.intensity = dirLightIntensity;
                    }

                    // Thunder follows after a short delay at a random point up to 300 units away
                    // on x and z from the camera. Three flashes select the long thunder sound.
                    yield return new WaitForSeconds(Random.Range(.1f,.8f));
                    soundPos.x = Random.Range(-300, 300);
                    soundPos.z = Random.Range(-300, 300);
                    if (numOfLighning < 3) {                        
                        audiomanager.Play_Positional_Sound(audiomanager.thunder, cameracontrol.curpos+ soundPos, 1000, .85f);
                    } else {
                        audiomanager.Play_Positional_Sound(audiomanager.thunder_long, cameracontrol.curpos + soundPos, 1000, .9f);
                    }
                }

            }
            // The loop repeats about once a second, plus any time spent on lightning.
            yield return waitTime;

        }
    }

    /// <summary>
    /// After snapping materials once, each cycle advances the time, applies the lights, waits,
    /// eases materials until they settle, and then checks the light states.
    /// </summary>
    IEnumerator TimeOfTheDayCoroutine() {
        float checkTime = 2;
        WaitForSeconds waitTime = new WaitForSeconds(checkTime*.5f);
        SetMaterialsByTimeOfDay(timeOfDay,true);

        bool _isTimeToLight = IsTimeToLight();
        bool _isTimeToInsideLight = IsTimeToInsideLight();

        //no need to wait another frame
        if (loadedFromSave) {
            // A loaded save may start in either light state, so both events fire at once to bring
            // listeners in line.
            TurnOnOffHeadLightsEvent.Invoke();
            TurnOnOffInsideLightsEvent.Invoke();
        }

        while (true) {

            //speed multiplier based on sunset or sunrise 
            if (Mathf.Abs(timeOfDay - 1) < .5f || Mathf.Abs(timeOfDay - 3) < .5f) timeOfDay += checkTime * sunriseSunsetDuration;
            else timeOfDay += checkTime * dayNightDuration;
            // Times within 0.5 of 1 or 3 advance by checkTime × sunriseSunsetDuration, and all
            // other times by checkTime × dayNightDuration. Wrapping keeps the value below 4.
            // Example: 4.1 becomes 0.1.
            if (timeOfDay >= 4) timeOfDay %= 4;

            SetTimeOfTheDay(timeOfDay);
            yield return waitTime;

            while (SetMaterialsByTimeOfDay(timeOfDay, false)) yield return null;

            yield return null;
            //check and invoke events for station lights
            if (_isTimeToLight != IsTimeToLight()) {
                TurnOnOffHeadLightsEvent.Invoke();
                // The events carry no state, so the cached flag is flipped to track what listeners
                // were last told.
                _isTimeToLight = !_isTimeToLight;
            }
            if (_isTimeToInsideLight != IsTimeToInsideLight()) {
                TurnOnOffInsideLightsEvent.Invoke();
                _isTimeToInsideLight = !_isTimeToInsideLight;
            } 
            yield return waitTime;
        }
    }

    /// <summary>
    /// Uses the same preset blending as SetMaterialsByTimeOfDay, but sets sun, ambient and fog
    /// directly without easing.
    /// </summary>
    private void SetTimeOfTheDay(float timeOfTheDay) {

        float t = timeOfTheDay % 1f;

        int from_preset = (int)Mathf.Floor(timeOfTheDay);
        int to_preset = (int)((from_preset == 3) ? 0 : from_preset + 1);


        dirLight.intensity = Mathf.Lerp(timeOfDaySettingsArray[from_preset].lightIntensity, timeOfDaySettingsArray[to_preset].lightIntensity, t);
        dirLight.color = Color.Lerp(timeOfDaySettingsArray[from_preset].lightColor, timeOfDaySettingsArray[to_preset].lightColor, t);
        RenderSettings.ambientLight = Color.Lerp(timeOfDaySettingsArray[from_preset].environmentColor, timeOfDaySettingsArray[to_preset].environmentColor, t);

        RenderSettings.fogColor = Color.Lerp(timeOfDaySettingsArray[from_preset].fogColor, timeOfDaySettingsArray[to_preset].fogColor, t);
    }
}
