/*
 * An empty MonoBehaviour that defines no fields or methods.
 */
using Mirror;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.UI;
using TMPro;
using OwnSceneManager = UnityEngine.SceneManagement.SceneManager;

public class GameMenu : MonoBehaviour
{
}
