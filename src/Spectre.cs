/*
 * Controls a free-flying spectator that persists across scene loads. On the owning client,
 * PlayerControls input flies it, turns it and cycles the view through the cameras of
 * Room.GamePlayers, with activeCameraNum -1 meaning its own camera. ForceNextCamera, a TargetRpc
 * given a removed player's index, keeps that view index pointing at a valid entry.
 */
using Mirror;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class Spectre : NetworkBehaviour
{
	[Header("Inputs")]
	PlayerControls playerControls;

	[Header("Camera")]
	[SerializeField] private Camera playerCamera;
	public int activeCameraNum = -1;
	private Camera activeCamera;

	[Header("UI")]
	[SerializeField] private GameObject gameMenu;
	[SerializeField] private GameObject versionPanel;
	[SerializeField] private TMP_Text versionText;

	[Header("Misc")]
	[SerializeField] private float moveSpeed = 5f;

	float sensitivityX = -1;
	float sensitivityY = 1;

	[SyncVar] public string DisplayName;

	public bool isLeader;

	NetworkManagerMK room;
	private NetworkManagerMK Room
	{
		get
		{
			if (room != null) { return room; }
			return room = NetworkManager.singleton as NetworkManagerMK;
		}
	}

	public override void OnStartAuthority()
    {
		playerControls = new PlayerControls();
		// GetFloat returns 0 for a missing key, so only a saved nonzero sensitivity replaces the
		// defaults of -1 and 1.
		if(PlayerPrefs.GetFloat("Sensitivity") != 0)
        {
			sensitivityX = -1 * PlayerPrefs.GetFloat("Sensitivity");
			sensitivityY = PlayerPrefs.GetFloat("Sensitivity");
        }
		playerControls.Spectre.Enable();
		playerControls.Spectre.N_Cam.performed += NextCamera;
		playerControls.Spectre.P_Cam.performed += PrevCamera;
		playerControls.Spectre.GameMenu.performed += PauseGame;
		playerControls.Spectre.EnableUI.performed += EnableOrDisableUI;

		versionText.text = Room.VersionText;

		Cursor.lockState = CursorLockMode.Locked;
		Cursor.visible = false;
	}

	public override void OnStartClient()
    {
		// Kept alive across scene loads; the spectre removes itself from Room.GameSpectres on
		// client stop and again on destroy.
		DontDestroyOnLoad(gameObject);
		Room.AddToSpectrePlayers(this);
        if(isOwned)
        {
			playerCamera.gameObject.SetActive(true);
			activeCamera = playerCamera;
			// Only the owning client sends its locally stored name, and the command sets the
			// SyncVar on the server so the name syncs back to clients.
			CmdSetDisplayName(NetworkManagerMK.DisplayName);
        }
	}

	public override void OnStopClient()
    {
		Room.GameSpectres.Remove(this);
	}

	public void OnDestroy()
	{
		if (playerControls != null)
			playerControls.Spectre.Disable();
		Room.GameSpectres.Remove(this);
	}

	[Server]
	public void SetDisplayName(string displayName)
	{
		DisplayName = displayName;
	}

    private void Update()
    {
		// The isOwned checks keep spectres owned by others from reading playerControls, which only
		// OnStartAuthority creates.
		if (!isOwned) { return; }
		HandleCameraRotation();
	}

    private void FixedUpdate()
    {
		if (!isOwned) { return; }
		HandleMovement();
		Ascend();
		Decend();
	}

	public void NextCamera(InputAction.CallbackContext context)
	{
		if (!context.performed)
			return;
		int pastCameraNum = activeCameraNum;
		activeCameraNum++;
		// Wraps past the last player to -1; for example, with 3 players index 2 moves to 3 and
		// becomes -1, the own camera.
		if(activeCameraNum >= Room.GamePlayers.Count)
        {
			activeCameraNum = -1;
		}
		if (activeCamera != null)
			activeCamera.gameObject.SetActive(false);
		if (activeCameraNum == -1)
			activeCamera = playerCamera;
		else
		{
			activeCamera = Room.GamePlayers[activeCameraNum].playerCamera;
			// The watched player's third-person view is switched off while their camera is in use,
			// and the previously watched player's view is switched back on below.
			Room.GamePlayers[activeCameraNum].TurnThirdPersonOnOff(false);
			versionPanel.SetActive(false);
		}
        if (pastCameraNum >= 0)
        {
			Room.GamePlayers[pastCameraNum].TurnThirdPersonOnOff(true);
		}
		activeCamera.gameObject.SetActive(true);
	}

	public void PrevCamera(InputAction.CallbackContext context)
    {
		if (!context.performed)
			return;
		int pastCameraNum = activeCameraNum;
		activeCameraNum--;
		if (activeCameraNum < -1)
        {
			activeCameraNum = Room.GamePlayers.Count - 1;
		}
		if (activeCamera != null)
			activeCamera.gameObject.SetActive(false);
		if (activeCameraNum == -1)
			activeCamera = playerCamera;
		else
        {
			activeCamera = Room.GamePlayers[activeCameraNum].playerCamera;
			Room.GamePlayers[activeCameraNum].TurnThirdPersonOnOff(false);
			versionPanel.SetActive(false);
		}
		if(pastCameraNum >= 0)
        {
			Room.GamePlayers[pastCameraNum].TurnThirdPersonOnOff(true);
		}
		activeCamera.gameObject.SetActive(true);
	}

	public void Ascend()
    {
        if (playerControls.Spectre.Ascend.ReadValue<float>() == 1)
        {
			Vector3 movement = new Vector3(0, 1, 0);
			movement *= moveSpeed * Time.fixedDeltaTime;
			// Translate defaults to local space; HandleCameraRotation only changes this object's
			// yaw, so its local up stays world up when it starts upright.
			gameObject.transform.Translate(movement);
		}
	}

	public void Decend()
	{
		if (playerControls.Spectre.Decend.ReadValue<float>() == 1)
		{
			Vector3 movement = new Vector3(0, -1, 0);
			movement *= moveSpeed * Time.fixedDeltaTime;
			gameObject.transform.Translate(movement);
		}
	}

	void HandleMovement()
	{
		Vector2 input = playerControls.Spectre.Move.ReadValue<Vector2>();
		// Movement follows the camera's full forward, pitch included, so flying forward while
		// looking up climbs; with moveSpeed 5 and a 0.02 s fixed step, a full push moves 0.1
		// units.
		Vector3 forward = playerCamera.transform.forward;
		Vector3 right = playerCamera.transform.right;

		forward = forward.normalized;
		right = right.normalized;

		Vector3 forwardMovement = input.y * forward;
		Vector3 rightMovement = input.x * right;
		Vector3 movement = forwardMovement + rightMovement;
		movement *= moveSpeed * Time.fixedDeltaTime;
		gameObject.transform.Translate(movement, Space.World);
	}

	void HandleCameraRotation()
	{
		Vector2 input = playerControls.Spectre.Look.ReadValue<Vector2>();

		float newUpDown = playerCamera.transform.rotation.eulerAngles.x - (input.y * sensitivityY * Time.fixedDeltaTime);
		// Pitch reads in 0–360, so values between 90 and 270 would tip the camera over; 95 clamps
		// to 90 and 265 clamps to 270, limiting the view to straight down or straight up.
		if (newUpDown < 270 && newUpDown > 90)
        {
			if (newUpDown < 180)
				newUpDown = 90;
			if (newUpDown >= 180)
				newUpDown = 270;
		}

		playerCamera.transform.eulerAngles = new Vector3(newUpDown, playerCamera.transform.rotation.eulerAngles.y, playerCamera.transform.rotation.eulerAngles.z);

		Vector3 movement = new Vector3(0, input.x * sensitivityX * Time.fixedDeltaTime, 0);

		movement *= 1;

		transform.eulerAngles -= movement;
	}

	public void PauseGame(InputAction.CallbackContext context)
	{
		gameMenu.SetActive(true);
		// Disables the entire control asset and frees the cursor so the menu can be clicked;
		// UnpauseGame reverses both.
		playerControls.Disable();
		Cursor.lockState = CursorLockMode.None;
		Cursor.visible = true;
	}

	public void UnpauseGame()
	{
		gameMenu.SetActive(false);
		playerControls.Enable();
		Cursor.lockState = CursorLockMode.Locked;
		Cursor.visible = false;
	}

	public void EnableOrDisableUI(InputAction.CallbackContext context)
	{
		if(versionPanel.activeSelf)
			versionPanel.SetActive(false);
        else
			versionPanel.SetActive(true);
    }

	[TargetRpc]
	public void ForceNextCamera(int playerArrayPos)
    {
		// A removed player earlier in the list shifts later ones down, so watching index 2 when
		// index 1 leaves becomes index 1 and still shows the same player.
		if(activeCameraNum > playerArrayPos)
        {
			activeCameraNum--;
			//Player when removed does not take priority of index shifting, camera num needs to be lowered by one
			Debug.Log("Forced Active Camera Num: " + activeCameraNum);
			return;
        }
		if(activeCameraNum == playerArrayPos)
        {
			// Here the watched player was the one removed, so the same index now holds the next
			// player, or falls back to -1 when it is past the end of Room.GamePlayers.
			if(activeCameraNum >= Room.GamePlayers.Count)
				activeCameraNum = -1;
			if (activeCamera != null)
				activeCamera.gameObject.SetActive(false);
			if (activeCameraNum == -1)
				activeCamera = playerCamera;
			else
			{
				if(activeCameraNum > 0)
               	    Room.GamePlayers[activeCameraNum-1].TurnThirdPersonOnOff(true);
				activeCamera = Room.GamePlayers[activeCameraNum].playerCamera;
				Room.GamePlayers[activeCameraNum].TurnThirdPersonOnOff(false);
				versionPanel.SetActive(false);
			}
			activeCamera.gameObject.SetActive(true);
		}
    }

    #region Networking
	[Command]
	public void CmdSetDisplayName(string newName)
	{
		DisplayName = newName;
	}
	#endregion
}
