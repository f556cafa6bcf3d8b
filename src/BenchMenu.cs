/*
 * Base for bench purchase panels. Open shows the panel, switches input to Menu mode and refreshes.
 * Close hides it and restores Gameplay mode. While the panel is active, Update calls the
 * subclass's Refresh every frame, and both cancel input and game end close it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

// Satın alım menüsü: kendi paneli vardır. Açıkken gameplay girdisi Menu moduna geçer, çakışmaz.
public abstract class BenchMenu : MonoBehaviour
{
    [SerializeField] protected InputReader input;
    [SerializeField] protected GameManager gameManager;
    [SerializeField] private GameObject panel;

    public bool IsOpen => panel.activeSelf;

    // Kapalı sebebi. Null iken Open açar; doluysa panel açılmaz.
    public virtual string LockedReason => null;

    protected abstract void Refresh();

    /// <summary>
    /// The panel starts hidden, so IsOpen stays false until Open runs.
    /// </summary>
    protected virtual void Awake() => panel.SetActive(false);

    protected virtual void OnEnable()
    {
        input.CancelPressed += Close;
        gameManager.GameEnded += Close;
    }

    protected virtual void OnDisable()
    {
        input.CancelPressed -= Close;
        gameManager.GameEnded -= Close;
    }

    private void Update()
    {
        if (IsOpen) Refresh();
    }

    public void Open()
    {
        if (gameManager.IsGameOver || input.Mode != InputMode.Gameplay || LockedReason != null)
        {
            return;
        }

        panel.SetActive(true);
        input.SetMode(InputMode.Menu);
        Refresh();
    }

    public void Close()
    {
        if (!IsOpen)
        {
            return;
        }

        panel.SetActive(false);
        // Mode is restored only if it is still Menu, so a mode set elsewhere while the menu was
        // open is kept.
        if (input.Mode == InputMode.Menu)
        {
            input.SetMode(InputMode.Gameplay);
        }
    }
}
