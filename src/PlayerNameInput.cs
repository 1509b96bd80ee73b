/*
 * Lets the player enter a display name, saves it in PlayerPrefs and passes it to NetworkManagerMK.
 * Start restores the last saved name, SetPlayerName runs on each edit and enables the continue
 * button only for 1–15 characters, and InitializeManager starts EOS with the input field's text as
 * the display name.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using EpicTransport;
using Mirror;
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;

public class PlayerNameInput : MonoBehaviour
{
    [Header("UI")]
    [SerializeField] private TMP_InputField nameInput = null;
    [SerializeField] private Button continueButton = null;

    public static string displayName { get; private set; }

    private NetworkManagerMK room;
    /// <summary>
    /// Looks up NetworkManager.singleton on first use and caches it; if it is not a
    /// NetworkManagerMK, the result is null and the lookup runs again next time.
    /// </summary>
    private NetworkManagerMK Room => room != null ? room : (room = NetworkManager.singleton as NetworkManagerMK);

    public void Start()
    {
        nameInput.text = PlayerPrefs.GetString("PlayerName");

        // A name of 16 or more characters, or an empty one, leaves the button disabled.
        continueButton.interactable = !string.IsNullOrEmpty(nameInput.text) && nameInput.text.Length <= 15;
    }

    public void SetPlayerName(string name)
    {
        continueButton.interactable = !string.IsNullOrEmpty(name) && name.Length <= 15;

        // Stored even when the button is disabled, so an empty or too-long name is still saved.
        displayName = name;
        PlayerPrefs.SetString("PlayerName", displayName);

        NetworkManagerMK.DisplayName = name;
    }

    public void InitializeManager()
    {
        Debug.Log("Initializing EOSManager");
        // EOSManager gets product, sandbox, deployment and client settings here, and takes
        // DisplayName from the input field rather than from displayName.
        EOSManager.Initialize(new TransportInitializeOptions()
        {
            ProductName = "toomanycooks",
            ProductId = "<PRODUCT_ID>",
            SandboxId = "<SANDBOX_ID>",
            DeploymentId = "<DEPLOYMENT_ID>",

            ClientId = "<CLIENT_ID>",
            ClientSecret = "<CLIENT_SECRET>",

            EncryptionKey = "<ENCRYPTION_KEY>",

            AuthInterfaceCredentialType = LoginCredentialType.ExternalAuth,
            ConnectInterfaceCredentialType = ExternalCredentialType.DeviceidAccessToken,
            DisplayName = nameInput.text
        });
    }
}
