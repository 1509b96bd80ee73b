/*
 * Joins a game from the address field, either through an online lobby code or through a direct
 * address. JoinLobby starts WaitForIP, which first asks a lobby web service to turn the typed text
 * into a host PUID. A 32-digit hex PUID switches to the EOS transport, and anything else is used
 * as a plain Telepathy address. The join and back buttons stay locked from the attempt until the
 * static connect or disconnect events re-enable them.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mirror;
using UnityEngine.Networking;
using Newtonsoft.Json.Linq;

public class JoinLobbyMenu : MonoBehaviour
{
	NetworkManagerMK room;

	[Header("UI")]
	[SerializeField] private GameObject landingPagePanel;
	[SerializeField] private TMP_InputField ipAddressField;
	[SerializeField] private Button joinButton;
	[SerializeField] private Button backButton;

	/// <summary>
	/// Holds the literal string NULL as a no-result sentinel; getLobbyCode resets it before each
	/// lookup and writes the first result's PUID into it.
	/// </summary>
	private string joinPUID = "NULL";

	private NetworkManagerMK Room
    {
        get
        {
			if (room != null) { return room; }
			return room = NetworkManager.singleton as NetworkManagerMK;
        }
    }

	void OnEnable()
    {
        // PlayerPrefs.GetString returns an empty string for a missing key, so a first run falls
        // back to localhost.
        if (PlayerPrefs.GetString("ipAddress") != "")
        {
			ipAddressField.text = PlayerPrefs.GetString("ipAddress");
		}
        else
        {
			ipAddressField.text = "localhost";
        }
		NetworkManagerMK.OnClientConnected += HandleClientConnected;
		NetworkManagerMK.OnClientDisconnected += HandleClientDisconnected;
	}

	/// <summary>
	/// The events are static, so this unsubscribe keeps a disabled menu from still reacting to
	/// connection changes.
	/// </summary>
	private void OnDisable()
    {
		NetworkManagerMK.OnClientConnected -= HandleClientConnected;
		NetworkManagerMK.OnClientDisconnected -= HandleClientDisconnected;
	}

	public void JoinLobby()
	{
		StartCoroutine(WaitForIP());
	}

	IEnumerator WaitForIP()
    {
		joinButton.interactable = false;
		backButton.interactable = false;

		// Yielding the nested coroutine makes Unity run the whole web lookup before the branch
		// below reads joinPUID.
		yield return getLobbyCode(ipAddressField.text);

		if (joinPUID != "NULL" && IsEOSProductID(joinPUID))
		{
			//ATTEMPT TO JOIN WITH LOBBY CODE
			while (!EpicTransport.EOSManager.Initialized)
			{
				yield return null;
			}
			Room.UseEOSTransport();

			PlayerPrefs.SetString("ipAddress", ipAddressField.text);
			PlayerPrefs.Save();

			Debug.Log("PUID to join: " + joinPUID);
			Room.networkAddress = joinPUID;
		}
		else
        {
			//ATTEMPT TO JOIN WITH DIRECT IP / LAN DEVICE
			Room.UseTelepathyTransport();

			Debug.Log("Address to join: " + ipAddressField.text);
			Room.networkAddress = ipAddressField.text;
		}
		
		Room.StartClient();
	}

	IEnumerator getLobbyCode(string code)
	{
		// Resetting first means a failed request or an empty result array leaves the sentinel, so
		// the direct-address branch is taken.
		joinPUID = "NULL";
		string hostUrl = "https://lobby-service.example/tmc/lobbyfind/" + code;

		using (UnityWebRequest webRequest = new UnityWebRequest(hostUrl, "GET"))
        {
			webRequest.downloadHandler = new DownloadHandlerBuffer();
			yield return webRequest.SendWebRequest();

			// Check for errors
			if (webRequest.result == UnityWebRequest.Result.ConnectionError || webRequest.result == UnityWebRequest.Result.ProtocolError)
			{
				Debug.LogError("<color=red>Error during GET request: " + webRequest.error + "</color>");
			}
			else
			{
				Debug.Log($"<color=green>GET Request Successful!</color> Status Code: {webRequest.responseCode}");
				JArray lobbyFindData = JArray.Parse(webRequest.downloadHandler.text);

				if (lobbyFindData.Count <= 0)
				{
					yield break;
				}
				joinPUID = (string)lobbyFindData[0]["PUID"];
			}
        }
	}

	void HandleClientConnected()
    {
		joinButton.interactable = true;
		backButton.interactable = true;
		this.gameObject.SetActive(false);
		landingPagePanel.SetActive(false);
	}

	void HandleClientDisconnected()
    {
		joinButton.interactable = true;
		backButton.interactable = true;
	}

	bool IsEOSProductID(string address)
    {
		// Accepts only a 32-character string of hexadecimal digits, such as a PUID returned by the
		// lookup.
		if (address.Length == 32 && System.Text.RegularExpressions.Regex.IsMatch(address, @"\A\b[0-9a-fA-F]+\b\Z"))
		{
			return true;
		}
		return false;
	}

	#region Networking

	#endregion
}
