/*
 * Fades a URP underwater screen effect by animating the material's _Intensity over fadeDuration
 * seconds. ToggleWaterEffect cancels any fade in progress and starts one toward the given value;
 * SnapIntensity cancels it and applies the value immediately. The renderer feature is switched on
 * before a fade to a positive value and off once intensity reaches zero, and OnDisable clears the
 * intensity.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using System.Collections;

public class ScreenWaterController : MonoBehaviour
{
    [Header("URP Setup")]
    [SerializeField] private ScriptableRendererFeature waterFeature;
    [SerializeField] private Material waterMaterial;                 // The underwater shader

    [Header("Animation Settings")]
    [SerializeField] private float fadeDuration = 2.0f;

    public bool isActive = false;
    private Coroutine fadeCoroutine;

    void Start()
    {
        // SAFETY: Disable everything by default.
        if (waterFeature != null) waterFeature.SetActive(false);

        // SAFETY: Ensure shader starts invisible.
        if (waterMaterial != null)
        {
            waterMaterial.SetFloat("_Intensity", 0f);
        }

        isActive = false;
    }

    public void ToggleWaterEffect(float intensity)
    {
        if (fadeCoroutine != null) StopCoroutine(fadeCoroutine);
        fadeCoroutine = StartCoroutine(FadeWater(intensity));
    }

    public void SnapIntensity(float intensity)
    {
        if(fadeCoroutine != null) StopCoroutine(fadeCoroutine);
        waterMaterial.SetFloat("_Intensity", intensity);
        // Only zero changes the feature's state here; a nonzero value leaves it on or off as it
        // already was.
        if(intensity == 0)
        {
            waterFeature.SetActive(false);
        }
    }

    IEnumerator FadeWater(float target)
    {
        if (waterMaterial == null || waterFeature == null) yield break;

        if (target > 0) waterFeature.SetActive(true);

        float startIntensity = waterMaterial.GetFloat("_Intensity");
        float time = 0f;

        while (time < fadeDuration)
        {
            time += Time.deltaTime;
            // Worked example: from 0 toward 1 with the default 2 s duration, after 0.5 s the
            // fraction is 0.25 and the intensity is 0.25.
            float current = Mathf.Lerp(startIntensity, target, time / fadeDuration);
            waterMaterial.SetFloat("_Intensity", current);
            yield return null;
        }

        waterMaterial.SetFloat("_Intensity", target);

        // If faded OUT, turn off the feature to stop rendering cost.
        if (target == 0) waterFeature.SetActive(false);
    }

    void OnDisable()
    {
        waterMaterial.SetFloat("_Intensity", 0f);
    }
}
