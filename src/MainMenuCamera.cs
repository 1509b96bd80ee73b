/*
 * Spins the object about its vertical axis at 5 degrees per second.
 */
using UnityEngine;

public class MainMenuCamera : MonoBehaviour
{
    void Update()
    {
        transform.Rotate(0, 5 * Time.deltaTime, 0);
    }
}
