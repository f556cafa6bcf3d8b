using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Oyuncunun asker komutları (InputReader olaylarını dinler). Normal modda tıklanan asker seçilir ve
/// komut moduna geçilir. Komut modunda zemine tıklamak askeri oraya yollar. Başka bir askere
/// tıklamak seçimi ona geçirir; sağlıkçı seçiliyse canı eksik askeri iyileştirmeye gider. Aynı
/// askere tıklamak ya da ESC seçimi kaldırır.
/// </summary>
public class SoldierCommander : MonoBehaviour
{
    [Tooltip("Asker seçerken imleç ışınının kalınlığı (askere tam denk gelmeyen tıklar da sayılsın)")]
    [SerializeField] private float pickRadius = 0.5f;

    [SerializeField] private InputReader input;
    [SerializeField] private Camera mainCamera;
    [SerializeField] private SoldierManager soldierManager;
    [SerializeField] private GameManager gameManager;
    [SerializeField] private PlayerMovement player;

    [SerializeField] private LayerMask soldierMask;
    [SerializeField] private LayerMask groundMask;

    private Soldier selected;

    private void OnEnable()
    {
        input.PrimaryPressed += OnPrimaryPressed;
        input.CancelPressed += OnCancelPressed;
        gameManager.GameEnded += Deselect;
    }

    private void OnDisable()
    {
        input.PrimaryPressed -= OnPrimaryPressed;
        input.CancelPressed -= OnCancelPressed;
        gameManager.GameEnded -= Deselect;
    }

    private void Update()
    {
        if (selected == null)
        {
            return;
        }

        // Paused is tolerated so that pausing keeps the selection. Any other mode, or the
        // soldier's death, drops it.
        if (selected.Health.IsDead || (input.Mode != InputMode.Command && input.Mode != InputMode.Paused))
        {
            Deselect();
            return;
        }

        // Sağlıkçı seçiliyken sahada canı eksik olan diğer askerler vurgulanır
        if (selected.IsMedic)
        {
            foreach (Soldier soldier in soldierManager.Soldiers)
            {
                // This runs every frame because health changes all the time. The medic itself is
                // never highlighted.
                soldier.SetHealable(soldier != selected && soldier.IsDamaged);
            }
        }
    }

    private void OnPrimaryPressed()
    {
        // Clicks are ignored after game over and while the player's view is overridden.
        if (gameManager.IsGameOver || player.ViewOverride != null)
        {
            return;
        }

        // In Gameplay mode a click that hits no soldier does nothing.
        if (input.Mode == InputMode.Gameplay)
        {
            Soldier picked = PickSoldier();
            if (picked != null)
            {
                Select(picked);
            }
            return;
        }

        if (input.Mode != InputMode.Command || selected == null)
        {
            return;
        }

        // A soldier under the cursor takes precedence over the ground behind it.
        Soldier clicked = PickSoldier();
        if (clicked == selected)
        {
            Deselect();
            return;
        }

        if (clicked != null)
        {
            // Sağlıkçı değilse seçim tıklanan askere geçer
            if (!selected.IsMedic)
            {
                Select(clicked);
                return;
            }

            // Sağlıkçı yalnız canı eksik askere gönderilir
            if (!clicked.IsDamaged)
            {
                return;
            }

            // The selection is dropped after the heal order, so the next click starts again in
            // Gameplay mode.
            selected.Heal(clicked);
            Deselect();
            return;
        }

        // This is reached only when no soldier was hit. If the ground point fails, the soldier
        // stays selected.
        if (TryGetGroundPoint(out Vector3 groundPoint))
        {
            selected.MoveTo(groundPoint);
            Deselect();
        }
    }

    private void OnCancelPressed()
    {
        // Yalnız komut modunda, seçili asker varken seçimi kaldırır
        if (selected != null && input.Mode == InputMode.Command)
        {
            Deselect();
        }
    }

    private void Select(Soldier soldier)
    {
        if (selected != null)
        {
            selected.SetSelected(false);
        }

        // The previous medic's highlights are cleared here. Update puts them back if the new
        // soldier is also a medic.
        ClearHealable();

        selected = soldier;
        selected.SetSelected(true);
        input.SetMode(InputMode.Command);
    }

    private void Deselect()
    {
        if (selected != null)
        {
            selected.SetSelected(false);
        }

        selected = null;

        ClearHealable();

        // Only Command mode is left here. A Paused or other mode set elsewhere is kept.
        if (input.Mode == InputMode.Command)
        {
            input.SetMode(InputMode.Gameplay);
        }
    }

    /// <summary>Tüm askerlerin iyileştirilebilir vurgusunu kaldırır.</summary>
    private void ClearHealable()
    {
        foreach (Soldier soldier in soldierManager.Soldiers)
        {
            soldier.SetHealable(false);
        }
    }

    // Askere tam denk gelmeyen tıklar da sayılsın diye küre ışını kullanılır; ilk çarpılan asker alınır
    private Soldier PickSoldier()
    {
        if (Physics.SphereCast(mainCamera.ScreenPointToRay(input.AimScreenPosition), pickRadius, out RaycastHit hit, 200f, soldierMask, QueryTriggerInteraction.Ignore))
        {
            // The hit collider may sit on a child object. The result is null when no Soldier is
            // above it.
            return hit.collider.GetComponentInParent<Soldier>();
        }
        return null;
    }

    // Tıklanan zemin noktası en yakın NavMesh noktasına yapıştırılır; yakında NavMesh yoksa komut verilmez
    private bool TryGetGroundPoint(out Vector3 point)
    {
        point = Vector3.zero;
        Ray ray = mainCamera.ScreenPointToRay(input.AimScreenPosition);
        if (!Physics.Raycast(ray, out RaycastHit hit, 200f, groundMask, QueryTriggerInteraction.Ignore))
        {
            return false;
        }

        // The search radius is 2 units around the hit point.
        if (!NavMesh.SamplePosition(hit.point, out NavMeshHit sample, 2f, NavMesh.AllAreas))
        {
            return false;
        }

        point = sample.position;
        return true;
    }
}
