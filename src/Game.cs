using UnityEngine;
using Mirror;
using static Item;
using TMPro;

public abstract class Game : NetworkBehaviour
{
    // Server only event calls
    #region Server

    /// <summary>
    /// Called when a player joins after the game Starts
    /// </summary>
    /// <param name="player"></param>
    [Server]
    public virtual void AddNewPlayer(NetworkGamePlayer player)
    {
        // The player number indexes both spawnLocations and savedScores, so it must be below the
        // length of each; savedScores holds four entries.
        player.SetPos(spawnLocations[player.PlayerNumber].position);
        player.SetRotation(spawnLocations[player.PlayerNumber].rotation);
        // Restores whatever SaveScore stored for this slot, so a player rejoining a slot gets back
        // the score left there, and an unused slot gives zero.
        player.NetworkScore = savedScores[player.PlayerNumber];
        // Scaling by zero clears any momentum carried in, so the player does not slide away from
        // the spawn point.
        player.gameObject.GetComponent<Rigidbody>().velocity *= 0; // Fixes a weird bug
        player.NetworkCanCollide = true;
        // After the countdown the joiner may move at once; during it the countdown frees it.
        player.NetworkCanMove = countDown <= 0.0f;
    }

    /// <summary>
    /// Saves the scores for the game when a player leaves
    /// </summary>
    /// <param name="playerNumber"></param>
    /// <param name="score"></param>
    [Server]
    public void SaveScore(int playerNumber, int score)
    {
        // Overwrites any earlier score for the slot; playerNumber must be 0 to 3.
        savedScores[playerNumber] = score;
    }

    /// <summary>
    /// Spawns an item in the center of the game that can be stepped on to get the item
    /// </summary>
    /// <param name="idToSpawn"></param>
    [Server]
    protected void spawnItemAtCenter(Item.ItemID idToSpawn)
    {
        // The item is set before Spawn so that clients receive it as part of the spawn.
        GroundItem groundItem = Instantiate(groundItemPrefab);
        groundItem.Networkitem = new Item(idToSpawn);
        groundItem.transform.position = ultraSpawnLocation.position;
        NetworkServer.Spawn(groundItem.gameObject);
    }
    #endregion

    // All games
    #region AllGames

    [Header("All Games")]
    [SerializeField]
    protected Transform[] spawnLocations;

    [SerializeField]
    public Transform ultraSpawnLocation;

    [SerializeField]
    protected GroundItem groundItemPrefab;

    [Scene]
    [SerializeField]
    private string mainMenu = default;

    [SerializeField]
    protected float countDown = 5.0f;

    [SerializeField]
    protected int lastCountDown = 5;

    protected bool isEnding = false;

    // All Games Utilities
    protected string winnerName = string.Empty;

    private string _defaultTopText;

    protected NetworkManagerMK room;

    protected string defaultTopText
    {
        get
        {
            return _defaultTopText;
        }
        set
        {
            // Every change pushes the text to all players at once through the derived override.
            _defaultTopText = value;
            UpdateGamePlayersTopText();
        }
    }

    /// <summary>
    /// Resolved lazily from the NetworkManager singleton; it is null if that singleton is not a
    /// NetworkManagerMK.
    /// </summary>
    protected NetworkManagerMK Room
    {
        get
        {
            if (room != null)
            {
                return room;
            }
            return room = NetworkManager.singleton as NetworkManagerMK;
        }
    }

    #endregion
    /// <summary>
    /// Starts the game on the Server. Called for all the games
    /// </summary>
    [Server]
    public virtual void StartGame()
    {
        // Places every current player at their own spawn point and shows the first countdown
        // number, which BaseGameUpdate then counts down.
        foreach (NetworkGamePlayer player in Room.GamePlayers) {
            player.gameObject.transform.position = spawnLocations[player.PlayerNumber].position;
            player.gameObject.transform.rotation = spawnLocations[player.PlayerNumber].rotation;
            player.gameObject.GetComponent<Rigidbody>().velocity *= 0;
            player.NetworkCanCollide = true;
            player.ChangeTopText("Game Starts In: <br>" + lastCountDown.ToString());
        }
    }

    #region AllGamesUnique

    /// <summary>
    /// Saved scores going to the next rooms saved scores array
    /// </summary>
    private int[] savedScores = new int[4];

    #endregion
    /// <summary>
    /// Unique method Called for all the games
    /// Used to update the game in the FixedUpdate in the derived classes
    /// This method will handle the countdown timer
    /// </summary>
    [Server]
    protected void BaseGameUpdate()
    {
        // Players who fall below y = -25, or who sit still above y = 40 with vertical speed under
        // 0.1, are sent back to their spawn point.
        foreach (NetworkGamePlayer player in Room.GamePlayers) // Prevents Players from going out of bounds
        {
            if (player.transform.position.y < -25)
            {
                player.SetPos(spawnLocations[player.PlayerNumber].position);
                player.SetRotation(spawnLocations[player.PlayerNumber].rotation);
            }
            // Reset the player if they are stuck somewhere high up
            if (player.transform.position.y > 40 && Mathf.Abs(player.GetComponent<Rigidbody>().velocity.y) < 0.1f)
            {
                player.SetPos(spawnLocations[player.PlayerNumber].position);
                player.SetRotation(spawnLocations[player.PlayerNumber].rotation);
            }
        }
        // Runs after the bounds check every physics step, so the countdown advances by
        // Time.fixedDeltaTime per call.
        HandleCountdownAndEndTimer();
    }

    /// <summary>
    /// Server Only
    /// Packaged the countdown timer into a function that can be called when the game needs it
    /// </summary>
    [Server]
    protected void HandleCountdownAndEndTimer()
    {
        // Start countdown phase: with countDown 5 and lastCountDown 5, the text changes once
        // countDown falls to 4, 3, 2, 1 and 0.
        if (countDown > 0.0f && !isEnding)
        {
            // Countdown decrements
            countDown -= Time.fixedDeltaTime;
            if (countDown <= lastCountDown - 1)
            {
                lastCountDown--;

                foreach (NetworkGamePlayer player in Room.GamePlayers)
                {
                    player.ChangeTopText("Game Starts In: <br>" + lastCountDown.ToString());
                }
            }
        }
        else if (Room.GamePlayers.Count > 0 && Room.GamePlayers[0] != null && !Room.GamePlayers[0].CanMove && !isEnding)
        {
            // Set Players to be able to move
            foreach (NetworkGamePlayer player in Room.GamePlayers)
            {
                player.NetworkCanMove = true;
                player.ChangeTopText(defaultTopText);
            }
        }

        // End phase, with the values set by EndGame: the same one-second steps, then the scene
        // change once countDown reaches zero.
        if (countDown > 0.0f && isEnding)
        {
            // Countdown decrements
            countDown -= Time.fixedDeltaTime;
            if (countDown <= lastCountDown - 1)
            {
                lastCountDown--;

                foreach (NetworkGamePlayer player in Room.GamePlayers)
                {
                    player.ChangeTopText("Winner <br>" + winnerName + "<br> Return to menu in: " + lastCountDown.ToString());
                }
            }
        }
        else if (isEnding)
            Room.ServerChangeScene(mainMenu);
    }
    // Derived classes
    #region DerivedClasses

    /// <summary>
    /// Derived class needs to call these base methods after doing all its important things.
    /// </summary>
    #region DerivedClassCalledMethods

    /// <summary>
    /// Unique method to the derived classes base functionality for updating the game
    /// Used for derived classes to call there own defined updates
    /// Needs to be called After any important game functionality is done
    /// </summary>
    [Server]
    public virtual void UpdateGame(object o)
    {

    }

    /// <summary>
    /// Called when a player switches items to provide the game with said event
    /// Needs to be called after any important game functionality for player switch is done
    /// </summary>
    /// <param name="player"></param>
    /// <param name="item"></param>
    [ServerCallback]
    public virtual void PlayerItemSwitched(NetworkGamePlayer player, Item item)
    {
    }

    #endregion

    #region EveryotherDerivedMethod

    /// <summary>
    /// This methods end job is to update what the players see as the top text by using method which the derived classes need
    /// to override. The Base method UpdateGamePlayerTopText is called whenever the players change there items 
    /// </summary>
    [ServerCallback]
    public virtual void UpdateGamePlayersTopText()
    {
    }

    /// <summary>
    /// Respawns the player at their spawn location
    /// </summary>
    /// <param name="playerNumber"></param>
    [Server]
    public void RespawnPlayer(int playerNumber)
    {
        // Uses the found player's own number to pick the spawn point.
        var player = Room.FindPlayer(playerNumber);

        player.SetPos(spawnLocations[player.PlayerNumber].position);
        player.SetRotation(spawnLocations[player.PlayerNumber].rotation);
    }

    /// <summary>
    /// Call this to end the game
    /// </summary>
    [Server]
    public void EndGame()
    {
        // Reuses the countdown fields, so the end timer lasts ten seconds, one label per second.
        lastCountDown = 10;
        countDown = 10.0f;
        int score = 0;
        // A strictly greater score is needed, so on a tie the player listed first wins; if no one
        // scores above zero, winnerName stays as it was.
        foreach (NetworkGamePlayer player in Room.GamePlayers) {
            if (player.Score > score) {
                winnerName = player.DisplayName;
                score = player.Score;
            }
        }

        foreach (NetworkGamePlayer player in Room.GamePlayers) {
            player.ChangeTopText("Winner <br>" + winnerName + "<br> Return to menu in: " + lastCountDown.ToString());
        }
        // Set last, so the next update runs the end countdown and not the start one.
        isEnding = true;
    }

    #endregion

    #endregion
}
