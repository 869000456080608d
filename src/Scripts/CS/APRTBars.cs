using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// AP and rage token bars of both sides, BattleSpecs caps both at 6.
/// </summary>
public class APRTBars : MonoBehaviour
{
    public Image FoeRage, PlayerRage, FoeAP, PlayerAP;

    public void UptData(int foeRage, int playerRage, int foeAP, int playerAP)
    {
        FoeRage.fillAmount = foeRage / 6f;
        PlayerRage.fillAmount = playerRage / 6f;
        FoeAP.fillAmount = foeAP / 6f;
        PlayerAP.fillAmount = playerAP / 6f;
    }
}
