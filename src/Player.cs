/*
 * Handles one networked player's turns in online chess. Each frame it reads a press and release on
 * a tile or piece, highlights the chosen piece and its PossibleMove tiles, and on a valid target
 * sends the move to all peers through Google Play Games real-time messaging before applying it
 * locally with RpcMovePiece. A countdown coroutine times every turn, and if it runs out on this
 * player's turn, the turn is forfeited with a switchTurn message. Taking a King ends the game and
 * records a win or a loss. Input is ignored unless Side equals BoardControl's SideTurn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class Player : MonoBehaviour {

    public string OpponentID { get; set; }
    public Side Side { get; set; }

    [SerializeField]
    private Material selectedMat;

    /// <summary>
    /// Holds the material that the selection highlight replaced, so it can be restored on deselect,
    /// on a move or when the turn switches.
    /// </summary>
    private Material previousMat;

    private List<TileControl> allowedMoves;

    /// <summary>
    /// tmpChessman and tmpTile hold what was under the cursor at mouse-down, and a click counts
    /// only if mouse-up hits the same object.
    /// </summary>
    private Chessman tmpChessman {get; set;}

    private Chessman selectedChessman { get; set; }

    private TileControl tmpTile { get; set; }

    private bool allowMove = true;
    /// <summary>
    /// Seconds per turn. After a forfeit the next countdown gets 5 more, which makes 20.
    /// </summary>
    private int countDownTime = 15;
    void Awake () {

        allowedMoves = new List<TileControl>();
    }

	// Use this for initialization
	void Start () {
        // The first turn gets countDownTime, which is 15 seconds, and every later move or switch
        // restarts the timer.
        StartCoroutine("Countdown", countDownTime);
	}
	
	// Update is called once per frame
	void Update () {
        GetPlayerClick();
	}

    private void GetPlayerClick ()
    {
        // Input is dropped when this player's side is not to move, when allowMove is false, or
        // once GoogleNetworkManager reports that the game has ended.
        if (this.Side != BoardControl.Instance.SideTurn || !allowMove || (GoogleNetworkManager.instance != null && GoogleNetworkManager.instance.EndGame ) )
        {
            
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            RaycastHit hit;
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

            if (Physics.Raycast(ray, out hit, Mathf.Infinity))
            {
                // The tile component is checked first, so each press records at most one of
                // tmpTile and tmpChessman.
                if (hit.collider.GetComponent<TileControl>())
                {
                    tmpTile = hit.collider.GetComponent<TileControl>();
                }
                else if (hit.collider.GetComponent<Chessman>())
                {
                    tmpChessman = hit.collider.GetComponent<Chessman>();
                }
            }
        }

        else if (Input.GetMouseButtonUp(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (tmpTile != null)
            {
                if (Physics.Raycast(ray, out hit, Mathf.Infinity))
                {
                    if (hit.collider.GetComponent<TileControl>() && hit.collider.GetComponent<TileControl>() == tmpTile)
                    {
                        DecideMove(null, hit.collider.GetComponent<TileControl>());
                    }
                }

                tmpTile = null;

            }
            else if (tmpChessman != null)
            {
                // A piece release is tested up to 100 units, while a tile release is tested
                // without a limit.
                if (Physics.Raycast(ray, out hit, 100))
                {
                    if (hit.collider.GetComponent<Chessman>() && hit.collider.GetComponent<Chessman>() == tmpChessman)
                    {
                        
                        SelectChessman(hit.collider.GetComponent<Chessman>());
                    }
                }

                tmpChessman = null;
            }
        }
    }

    void SelectChessman (Chessman man)
    {
        

        if (selectedChessman != null)
        {
            foreach (SkinnedMeshRenderer renderer in selectedChessman.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                renderer.material = previousMat;
            }

        }
        
                
        // A piece that is not of the side to move can only be a capture target, so it goes to
        // DecideMove with the current selection kept.
        if (man.side != BoardControl.Instance.SideTurn)
        {
            DecideMove(man);
            return;
        }

        ClearAllowedMoves();
        allowedMoves = man.PossibleMove();

        // A piece with no moves is not selected, and its highlights have already been cleared.
        if (allowedMoves.Count == 0) { return; }

        selectedChessman = man;

        foreach (SkinnedMeshRenderer renderer in selectedChessman.GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            previousMat = renderer.material;
            // selectedMat takes this piece's texture, so the highlight keeps the piece's look.
            selectedMat.mainTexture = previousMat.mainTexture;
            renderer.material = selectedMat;
        }

        foreach (TileControl manTile in allowedMoves)
        {
            manTile.GetComponent<MeshRenderer>().enabled = true;
        }

    }

    void DecideMove(Chessman man = null, TileControl tile = null)
    {

        // Clicking an enemy piece captures it only when a piece is selected and the enemy's tile
        // is in allowedMoves.
        if (man != null && selectedChessman != null && man.side != selectedChessman.side && allowedMoves.Contains(man.tile) )
        {
            MovePiece(man.tile);
        }

        // For a tile, an allowed target moves the selection and a tile holding a piece of the side
        // to move reselects. An empty tile that is not a target deselects, and an enemy tile that
        // is not allowed does nothing.
        if (tile != null)
        {
            if (selectedChessman != null)
            {
                if (allowedMoves.Contains(tile))
                {
                    MovePiece(tile);
                }
                else if (tile.Occupant != null && tile.Occupant.side == BoardControl.Instance.SideTurn)
                {
                    SelectChessman(tile.Occupant);
                }
                else if (tile.Occupant == null)
                {
                    
                    foreach (SkinnedMeshRenderer renderer in selectedChessman.GetComponentsInChildren<SkinnedMeshRenderer>())
                    {
                        renderer.material = previousMat;
                    }

                    selectedChessman = null;
                    ClearAllowedMoves();
                }

                
            }
            else
            {
                if (tile.Occupant != null && tile.Occupant.side == BoardControl.Instance.SideTurn)
                {
                    SelectChessman(tile.Occupant);
                }
            }
        }
    }

    void MovePiece (TileControl tile)
    {

        foreach (SkinnedMeshRenderer renderer in selectedChessman.GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            renderer.material = previousMat;
        }

        

           
        // PlayerMadeMove broadcasts first and RpcMovePiece then applies the same move locally.
        // Both calls read the source from selectedChessman.tile before it changes. The selection
        // is cleared afterwards because that piece has been moved or replaced.
        PlayerMadeMove(tile.X, tile.Z, selectedChessman.tile.X, selectedChessman.tile.Z);
        RpcMovePiece(tile.X, tile.Z, selectedChessman.tile.X, selectedChessman.tile.Z);
        ClearAllowedMoves();
        selectedChessman = null;
    }

    /// <summary>
    /// The message is five bytes: the playerMakesMove code, target X and Z, then source X and Z.
    /// Board indexes 0..7 fit in a byte, and the true flag asks for reliable delivery.
    /// </summary>
    public void PlayerMadeMove(int tileX, int tileZ, int cmX, int cmZ)
    {
        List<byte> tmpMessage = new List<byte>();
        tmpMessage.Add((byte)NetworkingCode.playerMakesMove);
        tmpMessage.Add((byte)tileX);
        
        tmpMessage.Add((byte)tileZ);
        tmpMessage.Add((byte)cmX);
        
        tmpMessage.Add((byte)cmZ);

        GooglePlayGames.PlayGamesPlatform.Instance.RealTime.SendMessageToAll(true, tmpMessage.ToArray());
    }

    /// <summary>
    /// Forfeits this turn by telling peers with a one-byte switchTurn message, then switching
    /// locally through RpcSwitchSide.
    /// </summary>
    public void PlayerLosesTurn()
    {
        ClearAllowedMoves();
        selectedChessman = null;
        

        List<byte> tmpMessage = new List<byte>();
        tmpMessage.Add((byte)NetworkingCode.switchTurn);
        GooglePlayGames.PlayGamesPlatform.Instance.RealTime.SendMessageToAll(true, tmpMessage.ToArray());

        RpcSwitchSide();

    }

    public void RpcSwitchSide() {
        BoardControl.Instance.SwitchSide();
        ClearAllowedMoves();

        if (selectedChessman != null)
        {
            foreach (SkinnedMeshRenderer renderer in selectedChessman.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                renderer.material = previousMat;
            }
        }
            
        selectedChessman = null;

        
        StopAllCoroutines();

        // After a switch, the new countdown runs for countDownTime + 5 = 20 seconds.
        StartCoroutine("Countdown", countDownTime + 5);
    }

    /// <summary>
    /// Applies a move from the source (cmX, cmZ) to the target (tileX, tileZ).
    /// </summary>
    public void RpcMovePiece(int tileX, int tileZ, int cmX, int cmZ)
    {
   
        TileControl tile = BoardControl.Instance.tileGrid[tileX, tileZ];
        Chessman man = BoardControl.Instance.tileGrid[cmX, cmZ].Occupant;

        if (tile.Occupant != null)
        {
            // EndGame runs before SwitchSide, so SideTurn still names the side that moved, and the
            // player whose Side matches it takes the win branch.
            if (tile.Occupant.GetType() == typeof(King))
            {
                EndGame();
            }
            tile.Occupant.TakeAttack(man);
            
        }

        // If the source tile holds no piece, nothing moves and the turn does not switch.
        if (man == null)
        {
            return;
        }

        if (man.GetType() == typeof(Pawn))
        {
            if (tile.Z == 7 || tile.Z == 0)
            {

                // Promotion: a pawn that reaches Z 0 or 7 becomes a Queen loaded from Resources at
                // Prefabs/<team>/Queen. The Queen takes the pawn's position, rotation, tile, side
                // and team before the pawn is destroyed.
                GameObject promoted = Instantiate(Resources.Load("Prefabs/" + man.team + "/Queen", typeof(GameObject))) as GameObject;
                promoted.transform.position = man.transform.position;
                promoted.transform.rotation = man.transform.rotation;
                promoted.GetComponent<Chessman>().tile = man.tile;
                promoted.GetComponent<Chessman>().side = man.side;
                promoted.GetComponent<Chessman>().team = man.team;

                Destroy(man.gameObject);
                man = promoted.GetComponent<Chessman>();


            }
        }


        man.Destination = tile;
        // The old tile must be cleared before man.tile is overwritten, or the reference to that
        // tile is lost.
        man.tile.Occupant = null;
        tile.Occupant = man;
        man.tile = tile;

        BoardControl.Instance.SwitchSide();

        // A move restarts the countdown at the full countDownTime for the next side.
        StopAllCoroutines();

        StartCoroutine("Countdown", countDownTime);

    }

    void ClearAllowedMoves()
    {
        // Hides the highlight mesh on each listed tile, then empties the list.
        foreach (TileControl tile in allowedMoves)
        {
            tile.GetComponent<MeshRenderer>().enabled = false;
        }
        allowedMoves.Clear();

    }

    /// <summary>
    /// Sets the shared EndGame flag, which stops input and the countdown loop, then records a win
    /// or a loss through Play Games events and leaderboards.
    /// </summary>
    void EndGame()
    {
        GoogleNetworkManager.instance.EndGame = true;
        GoogleNetworkManager.instance.QuitBtnText.text = "MAIN MENU";
        StopAllCoroutines();
        GoogleNetworkManager.instance.CountDownText.text = "";

        if (this.Side == BoardControl.Instance.SideTurn)
        {
            GooglePlayGames.PlayGamesPlatform.Instance.Events.IncrementEvent("YOUR_WINS_ID", 1);
            // After the increment comes a network-only fetch, and its CurrentCount is reported as
            // the leaderboard score. The winner message appears whether or not the report
            // succeeded. A null event skips reporting but still shows the message.
            GooglePlayGames.PlayGamesPlatform.Instance.Events.FetchEvent(GooglePlayGames.BasicApi.DataSource.ReadNetworkOnly, "YOUR_WINS_ID", (status, fetchedEvent) =>
            {

                if (fetchedEvent != null)
                {
                    Social.ReportScore((long)fetchedEvent.CurrentCount, "YOUR_WINS_ID", (bool success) =>
                    {
                        GoogleNetworkManager.instance.EndGameText.text = "CONGRATULATIONS " + GoogleNetworkManager.instance.GetSelf().DisplayName + ", YOU'VE WON!";
                        if (success)
                        {
                            if (GoogleNetworkManager.instance.HasFullGame)
                            {
                                Social.ReportScore((long)fetchedEvent.CurrentCount, "YOUR_FULL_GAME_WINS_ID", (bool ldrSuccess) =>
                                {
                                    
                                });
                            }

                            GoogleNetworkManager.instance.ConsoleText.text = fetchedEvent.CurrentCount.ToString();

                        }
                    });
                }
                else
                {
                    GoogleNetworkManager.instance.EndGameText.text = "CONGRATULATIONS " + GoogleNetworkManager.instance.GetSelf().DisplayName + ", YOU'VE WON!";
                }



            });
        }
        else
        {
            GooglePlayGames.PlayGamesPlatform.Instance.Events.IncrementEvent("YOUR_LOSSES_ID", 1);
            GooglePlayGames.PlayGamesPlatform.Instance.Events.FetchEvent(GooglePlayGames.BasicApi.DataSource.ReadNetworkOnly, "YOUR_LOSSES_ID", (status, fetchedEvent) =>
            {
                if (fetchedEvent != null)
                {
                    Social.ReportScore((long)fetchedEvent.CurrentCount, "YOUR_LOSSES_ID", (bool success) =>
                    {
                        if (success) {
                            // An ad is shown when the loss count is a multiple of 3, for example
                            // on losses 3, 6 and 9, and only after a successful report.
                            if (fetchedEvent.CurrentCount % 3 == 0) {
                                GoogleNetworkManager.instance.AdManager.ShowAd();
                            }

                            if (GoogleNetworkManager.instance.HasFullGame)
                            {
                                Social.ReportScore((long)fetchedEvent.CurrentCount, "YOUR_FULL_GAME_LOSSES_ID", (bool ldrSuccess) =>
                                {
                                    
                                });
                            }
                        }

                        GoogleNetworkManager.instance.EndGameText.text = "BETTER LUCK NEXT TIME " + GoogleNetworkManager.instance.GetSelf().DisplayName + ", YOU'VE BEEN DEFEATED BY " + GoogleNetworkManager.instance.Opponent.DisplayName;
                    });
                }
                else
                {
                    GoogleNetworkManager.instance.EndGameText.text = "BETTER LUCK NEXT TIME " + GoogleNetworkManager.instance.GetSelf().DisplayName + ", YOU'VE BEEN DEFEATED BY " + GoogleNetworkManager.instance.Opponent.DisplayName;
                }
            });
        }


        

    }

    /// <summary>
    /// Example with time 15: the text shows 14 down to 0, one number per second, and then the loop
    /// ends.
    /// </summary>
    IEnumerator Countdown (int time) {

        while (time > 0 && !GoogleNetworkManager.instance.EndGame) {
            time--;

            GoogleNetworkManager.instance.CountDownText.text = time.ToString();

            yield return new WaitForSeconds(1f);

        }

        // Only the player whose turn ran out forfeits, so just one side sends switchTurn. If the
        // game has ended, the timer text is cleared instead.
        if (!GoogleNetworkManager.instance.EndGame) {
            if (this.Side == BoardControl.Instance.SideTurn) {
                PlayerLosesTurn();
            }
        } else {
            GoogleNetworkManager.instance.CountDownText.text = "";
        }
    }

}
