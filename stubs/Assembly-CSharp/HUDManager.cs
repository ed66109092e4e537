// Stand-in for the game's HUD.
using Unity.Netcode;

public class HUDManager : NetworkBehaviour
{
    public static HUDManager Instance { get; private set; }
    public bool increaseHelmetCondensation;
    public string[] controlTips = new string[0];

    private void Awake() => Instance = this;

    public void ClearControlTips() => controlTips = new string[0];

    /// <summary>Rain on the visor: condensation builds up on the helmet.</summary>
    public void HelmetCondensationDrops() => increaseHelmetCondensation = true;
}
