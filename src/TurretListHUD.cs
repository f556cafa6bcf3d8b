/*
 * Mirrors TurretManager's turret list into a fixed set of row labels every frame. It also shows
 * either the machine-gun build price or a limit/busy message. Each label's parent object is
 * toggled, so unused rows disappear. Turrets beyond the number of rows are not listed.
 */
using TMPro;
using UnityEngine;

// Taret satirlari: TurretManager'in taret listesini her karede okur, satir/durum
// etiketlerini ve yeni taret satin alma metnini gunceller.
public class TurretListHUD : MonoBehaviour
{
    [SerializeField] private TurretManager turretManager;
    [SerializeField] private TMP_Text[] rows;
    [SerializeField] private TMP_Text buyText;

    private void Update()
    {
        var turrets = turretManager.Turrets;

        for (int i = 0; i < rows.Length; i++)
        {
            bool shown = i < turrets.Count;
            // The label's parent is toggled, so every row label must sit under its own row
            // container.
            rows[i].transform.parent.gameObject.SetActive(shown);
            if (shown)
                rows[i].text = string.Format("TARET #{0} - {1}",
                    i + 1, GetStateText(turrets[i].State));
        }

        int machineGunPrice = turretManager.GetBuildPrice(TurretWeapon.MachineGun, false);
        buyText.text = turretManager.CanBuild
            ? string.Format("YENİ TARET SATIN AL:\n${0:N0}", machineGunPrice)
            : "TARET SINIRI / MEŞGUL";
    }

    private static string GetStateText(TurretState state)
    {
        switch (state)
        {
            case TurretState.Carried: return "TAŞINIYOR";
            case TurretState.Dropped: return "YERDE";
            // Every state other than Carried and Dropped, including any added later, shows as
            // active.
            default: return "AKTİF";
        }
    }
}
