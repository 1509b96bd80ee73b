/*
 * Builds a settings screen that loads saved key rebinds and slider values from PlayerPrefs on
 * Start, shows the current binding of each action, and lets the player rebind one action at a time
 * through the Input System's interactive rebinding. Volume changes go to the AudioMixer and are
 * written to PlayerPrefs at once, while sensitivity and rebinds are written only by SaveSettings,
 * which also pushes the sensitivity to every NetworkGamePlayer. StartRebinding marks changes as
 * unsaved, and BackButtonPressed either shows a confirmation panel or calls ClearUnsavedBindings,
 * which reloads the stored values and swaps panels. completeRebind is the shared label refresh
 * after a rebind, a reset or a revert.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Audio;
using UnityEngine.UI;

public class OptionsMenu : MonoBehaviour
{
    /// <summary>
    /// Label i shows the Move binding at index i + 1, so indices 1 to 4 are used, matching Start,
    /// StartRebinding and completeRebind.
    /// </summary>
    [SerializeField] private TMP_Text[] movementKeys = new TMP_Text[4];
    [SerializeField] private TMP_Text interactKey;
    [SerializeField] private TMP_Text fireKey;
    [SerializeField] private TMP_Text dropKey;
    [SerializeField] private TMP_Text pauseKey;
    [SerializeField] private TMP_Text playerListKey;
    [SerializeField] private TMP_Text sensText;
    [SerializeField] private TMP_Text musicText;
    [SerializeField] private TMP_Text soundText;

    /// <summary>
    /// Start replaces this with a new PlayerControls, so any instance assigned in the Inspector is
    /// not the one used.
    /// </summary>
    [SerializeField] private PlayerControls playerControls;
    [SerializeField] private Slider senSlider;
    [SerializeField] private Slider musicSlider;
    [SerializeField] private Slider soundSlider;
    [SerializeField] private AudioMixer musicMixer;
    [SerializeField] private GameObject optionsPanel;
    [SerializeField] private GameObject toReturnPanel;
    [SerializeField] private GameObject areYouSurePanel;
    /// <summary>
    /// Set by StartRebinding and cleared by SaveSettings; moving the sensitivity slider does not
    /// set it.
    /// </summary>
    private bool unsavedChanges = false;
    /// <summary>
    /// Holds the most recently started rebind so completeRebind can dispose it; null until the
    /// first rebind.
    /// </summary>
    private InputActionRebindingExtensions.RebindingOperation rebindingOperation;

    void Start()
    {
        playerControls = new PlayerControls();

        // Restores the overrides that SaveSettings stored under "Rebinds" before any label is
        // filled in.
        playerControls.LoadBindingOverridesFromJson(PlayerPrefs.GetString("Rebinds"));

        movementKeys[0].text = playerControls.Player.Move.GetBindingDisplayString(1);
        movementKeys[1].text = playerControls.Player.Move.GetBindingDisplayString(2);
        movementKeys[2].text = playerControls.Player.Move.GetBindingDisplayString(3);
        movementKeys[3].text = playerControls.Player.Move.GetBindingDisplayString(4);

        interactKey.text = playerControls.Player.Interact.GetBindingDisplayString();
        fireKey.text = playerControls.Player.Fire.GetBindingDisplayString();
        dropKey.text = playerControls.Player.DropItem.GetBindingDisplayString();
        pauseKey.text = playerControls.Player.GameMenu.GetBindingDisplayString();
        playerListKey.text = playerControls.Player.PlayerList.GetBindingDisplayString();

        // GetFloat returns 0 for a missing key, so 0 counts as unset: a first run, or a stored 0,
        // gives a sensitivity of 3.
        if (PlayerPrefs.GetFloat("Sensitivity") != 0)
        {
            senSlider.value = PlayerPrefs.GetFloat("Sensitivity");
        }
        else
        {
            senSlider.value = 3;
        }

        sensText.text = "Sensitivity: " + senSlider.value.ToString();

        // Same rule for the volumes: a missing or 0 value falls back to 0.5.
        if (PlayerPrefs.GetFloat("MusicVol") != 0)
        {
            musicSlider.value = PlayerPrefs.GetFloat("MusicVol");
        }
        else
        {
            musicSlider.value = .5f;
        }

        if (PlayerPrefs.GetFloat("SoundVol") != 0)
        {
            soundSlider.value = PlayerPrefs.GetFloat("SoundVol");
        }
        else
        {
            soundSlider.value = .5f;
        }

        // Pushes both volumes to the mixer and writes them back to PlayerPrefs, so the mixer
        // matches the sliders from the first frame.
        ChangeMusicValue(musicSlider.value);
        ChangeSoundValue(soundSlider.value);
    }

    void Update()
    {
        
    }

    public void SaveSettings()
    {
        // Rounded to two decimals before storing, e.g. 2.3456 becomes 2.35.
        PlayerPrefs.SetFloat("Sensitivity", (float)Math.Round(senSlider.value, 2));
        // Updates every NetworkGamePlayer in the scene so the new sensitivity takes effect without
        // a reload.
        foreach (NetworkGamePlayer nGP in FindObjectsByType<NetworkGamePlayer>(FindObjectsSortMode.None))
        {
            nGP.UpdateSens(((float)Math.Round(senSlider.value, 2)));
        }
        // Saved under the key that Start and ClearUnsavedBindings read back.
        PlayerPrefs.SetString("Rebinds", playerControls.SaveBindingOverridesAsJson());
        Debug.Log(PlayerPrefs.GetString("Rebinds"));
        unsavedChanges = false;
    }

    public void ChangeSensText(float sens)
    {
        // Only updates the label; the value is stored by SaveSettings.
        sensText.text = "Sensitivity: " + Math.Round(sens, 2);
    }

    public void ChangeMusicValue(float volume)
    {
        // The label shows a percentage, e.g. 0.5 becomes "Music Volume: 50"; the mixer gets
        // decibels, 20 * log10(0.5) ≈ -6 dB, and 1 gives 0 dB.
        musicText.text = "Music Volume: " + Math.Round(volume * 100, 0);
        musicMixer.SetFloat("MusicVol", (Mathf.Log10(volume) * 20));
        // Stored immediately, so volume needs no SaveSettings call and is not reverted by
        // ClearUnsavedBindings.
        PlayerPrefs.SetFloat("MusicVol", musicSlider.value);
    }

    public void ChangeSoundValue(float volume)
    {
        soundText.text = "Sound Volume: " + Math.Round(volume * 100, 0);
        // Sound uses the same mixer as music, through its "SoundVol" parameter.
        musicMixer.SetFloat("SoundVol", (Mathf.Log10(volume) * 20));
        PlayerPrefs.SetFloat("SoundVol", soundSlider.value);
    }

    /// <summary>
    /// Values 0–3 rebind Move binding indices 1–4, and 4–8 rebind Interact, Fire, DropItem,
    /// GameMenu and PlayerList; any other value starts nothing but still marks changes unsaved.
    /// </summary>
    public void StartRebinding(int control)
    {
        switch (control)
        {
            case 0:
                movementKeys[0].text = "";
                // The label is blanked while waiting. OnMatchWaitForAnother(.1f) waits 0.1 s after
                // a match for a better control, and OnComplete refreshes the labels.
                rebindingOperation = playerControls.Player.Move.PerformInteractiveRebinding(1).OnMatchWaitForAnother(.1f).OnComplete(operation => completeRebind()).Start();
                break;
            case 1:
                movementKeys[1].text = "";
                rebindingOperation = playerControls.Player.Move.PerformInteractiveRebinding(2).OnMatchWaitForAnother(.1f).OnComplete(operation => completeRebind()).Start();
                break;
            case 2:
                movementKeys[2].text = "";
                rebindingOperation = playerControls.Player.Move.PerformInteractiveRebinding(3).OnMatchWaitForAnother(.1f).OnComplete(operation => completeRebind()).Start();
                break;
            case 3:
                movementKeys[3].text = "";
                rebindingOperation = playerControls.Player.Move.PerformInteractiveRebinding(4).OnMatchWaitForAnother(.1f).OnComplete(operation => completeRebind()).Start();
                break;
            case 4:
                interactKey.text = "";
                rebindingOperation = playerControls.Player.Interact.PerformInteractiveRebinding().OnMatchWaitForAnother(.1f).OnComplete(operation => completeRebind()).Start();
                break;
            case 5:
                fireKey.text = "";
                rebindingOperation = playerControls.Player.Fire.PerformInteractiveRebinding().OnMatchWaitForAnother(.1f).OnComplete(operation => completeRebind()).Start();
                break;
            case 6:
                dropKey.text = "";
                rebindingOperation = playerControls.Player.DropItem.PerformInteractiveRebinding().OnMatchWaitForAnother(.1f).OnComplete(operation => completeRebind()).Start();
                break;
            case 7:
                pauseKey.text = "";
                rebindingOperation = playerControls.Player.GameMenu.PerformInteractiveRebinding().OnMatchWaitForAnother(.1f).OnComplete(operation => completeRebind()).Start();
                break;
            case 8:
                playerListKey.text = "";
                rebindingOperation = playerControls.Player.PlayerList.PerformInteractiveRebinding().OnMatchWaitForAnother(.1f).OnComplete(operation => completeRebind()).Start();
                break;
        }
        unsavedChanges = true;
    }

    /// <summary>
    /// Rereads every binding label from playerControls and then disposes the stored operation;
    /// ResetBindings and ClearUnsavedBindings also call it to refresh labels without a rebind in
    /// progress.
    /// </summary>
    private void completeRebind()
    {
        Debug.Log("Rebind Complete");

        movementKeys[0].text = playerControls.Player.Move.GetBindingDisplayString(1);
        movementKeys[1].text = playerControls.Player.Move.GetBindingDisplayString(2);
        movementKeys[2].text = playerControls.Player.Move.GetBindingDisplayString(3);
        movementKeys[3].text = playerControls.Player.Move.GetBindingDisplayString(4);

        interactKey.text = playerControls.Player.Interact.GetBindingDisplayString();
        fireKey.text = playerControls.Player.Fire.GetBindingDisplayString();
        dropKey.text = playerControls.Player.DropItem.GetBindingDisplayString();
        pauseKey.text = playerControls.Player.GameMenu.GetBindingDisplayString();
        playerListKey.text = playerControls.Player.PlayerList.GetBindingDisplayString();

        // Null when no rebind has been started yet.
        if (rebindingOperation != null)
        {
            rebindingOperation.Dispose();
        }
    }

    /// <summary>
    /// Resets sensitivity on the slider only; nothing is written to PlayerPrefs until SaveSettings.
    /// </summary>
    public void ResetBindings()
    {
        playerControls.LoadBindingOverridesFromJson("");
        senSlider.value = 3;
        ChangeSensText(senSlider.value);
        completeRebind();
    }

    public void BackButtonPressed()
    {
        if (unsavedChanges)
        {
            areYouSurePanel.SetActive(true);
        }
        else
        {
            ClearUnsavedBindings();
        }
    }

    /// <summary>
    /// Discards unsaved rebinds and sensitivity by reloading them from PlayerPrefs, then closes the
    /// options and confirmation panels and shows the return panel.
    /// </summary>
    public void ClearUnsavedBindings()
    {
        playerControls.LoadBindingOverridesFromJson(PlayerPrefs.GetString("Rebinds"));
        // As in Start, a missing (or 0) sensitivity falls back to 3.
        if (PlayerPrefs.GetFloat("Sensitivity") != 0)
        {
            senSlider.value = PlayerPrefs.GetFloat("Sensitivity");
        }
        else
        {
            senSlider.value = 3;
        }
        ChangeSensText(senSlider.value);
        completeRebind();
        optionsPanel.SetActive(false);
        areYouSurePanel.SetActive(false);
        toReturnPanel.SetActive(true);
    }
}
