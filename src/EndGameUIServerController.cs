/*
 * Lets the server play the end-of-game animation on every client. The server calls
 * ServerShowEndGameScreen, and the ClientRpc hands the message to each client's local
 * EndGameUIController.
 */
using Unity.Netcode;

public class EndGameUIServerController : NetworkBehaviour
{
    public static EndGameUIServerController Instance;

    void Awake()
    {
        Instance = this;
    }

    public void ServerShowEndGameScreen(string message)
    {
        ShowEndgameScreenClientRpc(message);
    }

    [ClientRpc]
    void ShowEndgameScreenClientRpc(string message)
    {
        EndGameUIController.Instance.PlayEndAnimation(message);
    }
}
