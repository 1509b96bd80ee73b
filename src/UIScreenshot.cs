/*
 * Renders the assigned camera once into an offscreen render texture of width × height, copies it
 * into a Texture2D, and writes it as UIScreenshot.png under Application.dataPath; it is run from
 * the component's context menu.
 */
using UnityEngine;

public class UIScreenshot : MonoBehaviour
{
    public Camera uiCamera;
    public int width = 1920;
    public int height = 1080;

    [ContextMenu("Take UI Screenshot")]
    public void CaptureTransparentUI()
    {
        RenderTexture rt = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
        uiCamera.targetTexture = rt;
        Texture2D image = new Texture2D(width, height, TextureFormat.RGBA32, false);

        uiCamera.Render();

        // ReadPixels reads from RenderTexture.active, so it has to be set before the copy.
        RenderTexture.active = rt;
        image.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        image.Apply();

        // Clearing targetTexture lets the camera render to the screen again.
        uiCamera.targetTexture = null;
        RenderTexture.active = null;
        DestroyImmediate(rt);

        byte[] bytes = image.EncodeToPNG();
        DestroyImmediate(image);
        string path = Application.dataPath + "/UIScreenshot.png";
        System.IO.File.WriteAllBytes(path, bytes);
        Debug.Log("Saved UI screenshot to: " + path);
    }
}
