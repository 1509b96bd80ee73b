/*
 * Drives the landing, name and options panels of the main menu and starts hosting. The two Host
 * methods pick a transport on the shared NetworkManagerMK, set its LANHost flag, call StartHost
 * and hide the landing panel. Start and SetMuteImage keep the mute button icon in line with the
 * Menu Muted preference.
 */
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using OwnSceneManager = UnityEngine.SceneManagement.SceneManager;

public class MainMenu : MonoBehaviour
{
	NetworkManagerMK room;

	[Header("UI")]
	[SerializeField] private GameObject landingPagePanel;
	[SerializeField] private GameObject chooseNamePagePanel;

	[SerializeField] private GameObject optionsMenuPanel;

	[SerializeField] private TMP_Text versionText;
	[SerializeField] private Image muteButtonImage;

	private NetworkManagerMK Room
	{
		get
		{
			if (room != null) { return room; }
			return room = NetworkManager.singleton as NetworkManagerMK;
		}
	}

	public void Start()
	{
		versionText.text = Room.VersionText;

		//Menu Music
		int value = PlayerPrefs.GetInt("Menu Muted");
		// A stored value above zero shows the mute icon and zero shows the unmute icon; a negative
		// value leaves the sprite as assigned in the scene.
		if (value > 0)
		{
			Sprite newSpr = Resources.Load<Sprite>("UI/Icons/mute");
			muteButtonImage.sprite = newSpr;
		}
		else if (value == 0)
		{
			Sprite newSpr = Resources.Load<Sprite>("UI/Icons/unmute");
			muteButtonImage.sprite = newSpr;
		}
	}
	public void HostEOSLobby()
	{
		// Hosting an EOS lobby is refused with a log message until EOSManager reports it is
		// initialized, so the call has to be made again later.
		if (!EpicTransport.EOSManager.Initialized)
		{
			Debug.Log("Please wait for the EOSManager to initialize");
			return;
		}
		Room.UseMultiplexTransport();
		Room.LANHost = false;
		Room.StartHost();
		landingPagePanel.SetActive(false);
	}

	public void HostLANLobby()
	{
		//Host TCP things using telepathy transport.
		Room.UseTelepathyTransport();
		Room.LANHost = true;
		Room.StartHost();
		landingPagePanel.SetActive(false);
	}

	#region UI

	public void DisableStuffForNewGame()
	{
		landingPagePanel.SetActive(false);
		chooseNamePagePanel.SetActive(false);
	}

	public void EnableMenuStuff()
	{
		landingPagePanel.SetActive(true);
		chooseNamePagePanel.SetActive(false);
	}

	public void MainToOptionsMenu()
	{
		landingPagePanel.SetActive(false);
		optionsMenuPanel.SetActive(true);
	}

	public void OptionsToMainMenu()
	{
		optionsMenuPanel.SetActive(false);
		landingPagePanel.SetActive(true);
	}

	public void SetMuteImage()
	{
		// Chooses by the current sprite's name, which is the asset name mute when it was loaded
		// from UI/Icons/mute.
		if (muteButtonImage.sprite.name == "mute")
        {
			Sprite newSpr = Resources.Load<Sprite>("UI/Icons/unmute");
			muteButtonImage.sprite = newSpr;
		}
        else
        {
			Sprite newSpr = Resources.Load<Sprite>("UI/Icons/mute");
			muteButtonImage.sprite = newSpr;
		}
	}

    #endregion
}
