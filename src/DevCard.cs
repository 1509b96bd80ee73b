using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Intro card that fades in, holds, fades out and then opens MainMenu.
/// </summary>
public class DevCard : MonoBehaviour
{
    [SerializeField]
    private Image devImage = null;

    private Color devColor = new Color(0, 0, 0);

    private float timer = 0.0f;
    private bool completedFadeIn = false;

    // Start is called before the first frame update
    void Start()
    {
        // Starts from the alpha set on the Image, so fading in continues from that value.
        devColor = devImage.color;

    }

    // Fades the card in, holds it, then fades it out
    private void FixedUpdate()
    {


        Debug.Log(devColor.a);

        // While the image has not finished fading in
        if (devImage.color.a < 1f && !completedFadeIn)
        {
            // Alpha changes by 1 per second, so a full fade from 0 takes about 1 s.
            devColor.a += Time.fixedDeltaTime;
            devImage.color = devColor;
        }
        else
        {
            completedFadeIn = true;
            timer += Time.fixedDeltaTime;

            // The 3 s hold is counted from the end of the fade-in. The timer keeps running during
            // the fade-out.
            if (timer >= 3f)
            {
                // Once the image has finished fading in, decrease alpha

                if (devImage.color.a > 0)
                {
                    devColor.a -= Time.fixedDeltaTime;
                    devImage.color = devColor;
                }
                else
                {
                    // Once the image fades out, open the main menu
                    SceneManager.LoadScene("MainMenu");
                }

            }



        }


    }
}
