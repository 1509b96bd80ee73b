/*
 * Fades a URP renderer feature's vignette in and out by animating the material's _Radius value.
 * ToggleVignetteEffect replaces any running fade with a new one, and SnapIntensity stops the fade
 * and sets the value at once. The feature is enabled before a fade to a positive value and
 * disabled once the value reaches zero.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using System.Collections;

public class ScreenVignetteController : MonoBehaviour
{
    [Header("URP Setup")]
    [SerializeField] private ScriptableRendererFeature vignFeature; 
    [SerializeField] private Material vignMaterial;                

    [Header("Animation Settings")]
    [SerializeField] private float fadeDuration = 0.05f;

    public bool isActive = false;
    private Coroutine fadeCoroutine;

    void Start()
    {
        if (vignFeature != null) vignFeature.SetActive(false);

        if (vignMaterial != null)
        {
            vignMaterial.SetFloat("_Intensity", 0f);
        }

        isActive = false;
    }

    public void ToggleVignetteEffect(float intensity)
    {
        if (fadeCoroutine != null) StopCoroutine(fadeCoroutine);
        fadeCoroutine = StartCoroutine(FadeVignette(intensity));
    }

    public void SnapIntensity(float intensity)
    {
        if (fadeCoroutine != null) StopCoroutine(fadeCoroutine);
        vignMaterial.SetFloat("_Radius", intensity);
        if (intensity == 0)
        {
            vignFeature.SetActive(false);
        }
    }

    IEnumerator FadeVignette(float target)
    {
        if (vignMaterial == null || vignFeature == null) yield break;

        if (target > 0) vignFeature.SetActive(true);

        // The fade starts from whatever value the material holds now, so a fade interrupted
        // halfway continues from there instead of jumping.
        float startIntensity = vignMaterial.GetFloat("_Radius");
        float time = 0f;

        while (time < fadeDuration)
        {
            time += Time.deltaTime;
            // Mathf.Lerp clamps its fraction at 1, so a last frame that overshoots fadeDuration
            // still lands exactly on the target.
            float current = Mathf.Lerp(startIntensity, target, time / fadeDuration);
            vignMaterial.SetFloat("_Radius", current);
            yield return null;
        }

        vignMaterial.SetFloat("_Radius", target);

        if (target == 0) vignFeature.SetActive(false);
    }

    void OnDisable()
    {
        vignMaterial.SetFloat("_Radius", 1f);
    }
}
