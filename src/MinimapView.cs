/*
 * Draws a top-down minimap centred on the player, with coloured UI dots laid over a camera image.
 * The camera is rendered on demand, not every frame. It renders a square larger than the shown
 * area, and between renders the RawImage's uvRect slides across that texture to follow the player.
 * Every LateUpdate the player, generator, turret, optional soldier and zombie positions are mapped
 * into dot positions. Dots come from per-kind pools that only grow; surplus dots are disabled
 * instead of destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MinimapView : MonoBehaviour
{
    [SerializeField] private Camera mapCamera;
    [SerializeField] private RawImage mapImage;
    [SerializeField] private RectTransform dotContainer;
    [SerializeField] private Transform player;
    [SerializeField] private Transform generator;
    [SerializeField] private TurretManager turretManager;

    /// <summary>
    /// World units from the map centre to the edge of the visible square; renderMargin is the extra
    /// border rendered around it so the view can slide without a new render.
    /// </summary>
    [SerializeField] private float viewHalfSize = 20f;
    [SerializeField] private float renderMargin = 10f;
    /// <summary>
    /// Measured in unscaled time, so the map keeps redrawing while Time.timeScale is 0.
    /// </summary>
    [SerializeField] private float redrawInterval = 0.25f;
    [SerializeField] private float dotSize = 7f;
    [SerializeField] private float playerDotSize = 12f;

    [Header("Renkler")]
    [SerializeField] private Color playerColor = new Color(0.25f, 0.85f, 1f);
    [SerializeField] private Color turretColor = new Color(0.3f, 1f, 0.4f);
    [SerializeField] private Color zombieColor = new Color(1f, 0.15f, 0.12f);
    [SerializeField] private Color generatorColor = new Color(0.70f, 0.45f, 1f);
    [SerializeField] private SoldierManager soldierManager;
    [SerializeField] private Color soldierColor = new Color(1f, 0.85f, 0.25f);

    private Image playerDot;
    private Image generatorDot;
    private readonly List<Image> zombieDots = new List<Image>();
    private readonly List<Image> turretDots = new List<Image>();
    private readonly List<Image> soldierDots = new List<Image>();
    private float nextRedraw;
    /// <summary>
    /// Player's x/z at the last camera render, which is the centre of the current texture;
    /// mapCenter is the player's position this frame.
    /// </summary>
    private Vector2 renderedCenter;
    private Vector2 mapCenter;

    private void Start()
    {
        playerDot = CreateDot("Player", playerColor, playerDotSize);
        // The generator dot is 1.6 times dotSize, 11.2 px at the default size of 7.
        generatorDot = CreateDot("Generator", generatorColor, dotSize * 1.6f);
    }

    private void LateUpdate()
    {
        var player2D = new Vector2(player.position.x, player.position.z);

        // Devasa haritanin tamami yerine yalniz oyuncunun yakin cevresi cizilir.
        // Kamera, sure dolana ya da oyuncu kenar payini asana kadar yeniden cizmez.
        Vector2 delta = player2D - renderedCenter;
        // A move past the margin on either axis forces a render, because the visible window would
        // otherwise slide past the edge of the rendered texture.
        bool moved = Mathf.Abs(delta.x) > renderMargin || Mathf.Abs(delta.y) > renderMargin;
        if (Time.unscaledTime >= nextRedraw || moved)
        {
            nextRedraw = Time.unscaledTime + redrawInterval;
            renderedCenter = player2D;
            mapCamera.transform.position = new Vector3(
                player2D.x, mapCamera.transform.position.y, player2D.y);
            // With the defaults the ortho size is 30, so each render covers a 60-unit square, of
            // which 40 units are shown.
            mapCamera.orthographicSize = viewHalfSize + renderMargin;
            mapCamera.Render();
        }

        float renderedSize = 2f * (viewHalfSize + renderMargin);
        // The visible fraction of the texture, 40/60 ≈ 0.667 with the defaults.
        float visible = 2f * viewHalfSize / renderedSize;
        // Example: 5 units east of the last render centre gives offset.x = 5/60 ≈ 0.083, so
        // uvRect.x = 0.5 + 0.083 - 0.333 = 0.25. At the 10-unit limit, x + width reaches exactly
        // 1, so the window stays inside the texture.
        Vector2 offset = (player2D - renderedCenter) / renderedSize;
        mapImage.uvRect = new Rect(0.5f + offset.x - 0.5f * visible,
                                   0.5f + offset.y - 0.5f * visible, visible, visible);
        // Must be set before any Place call, because Place measures every dot from mapCenter.
        mapCenter = player2D;
        Place(playerDot, player.position);
        Place(generatorDot, generator.position);

        var turrets = turretManager.Turrets;
        UpdateDots(turretDots, turrets.Count, turretColor, dotSize * 1.4f,
                   i => turrets[i].transform.position);
        // The soldier manager is optional; turretManager and the other references are used without
        // a null check.
        if (soldierManager != null)
        {
            var soldiers = soldierManager.Soldiers;
            UpdateDots(soldierDots, soldiers.Count, soldierColor, dotSize * 1.2f,
                       i => soldiers[i].transform.position);
        }

        var zombies = Zombie.All;
        UpdateDots(zombieDots, zombies.Count, zombieColor, dotSize,
                   i => zombies[i].transform.position);
    }

    /// <summary>
    /// Color and size are applied only when a dot is created, so later calls with other values
    /// leave existing pool dots unchanged.
    /// </summary>
    private void UpdateDots(List<Image> pool, int count, Color color, float size,
                            System.Func<int, Vector3> getPosition)
    {
        while (pool.Count < count) pool.Add(CreateDot("Dot", color, size));
        for (int i = 0; i < pool.Count; i++)
        {
            bool active = i < count;
            // Enabled is written only when it changes, which avoids a redundant write on every dot
            // each frame.
            if (pool[i].enabled != active) pool[i].enabled = active;
            if (active) Place(pool[i], getPosition(i));
        }
    }

    private void Place(Image dot, Vector3 worldPosition)
    {
        Vector2 size = dotContainer.rect.size;
        // Maps world x/z into container pixels. Example: with a 200 px container and viewHalfSize
        // 20, a zombie 10 units east gives 10/40 × 200 = 50 px.
        float x = (worldPosition.x - mapCenter.x) / (2f * viewHalfSize) * size.x;
        float y = (worldPosition.z - mapCenter.y) / (2f * viewHalfSize) * size.y;
        float half = 0.5f * size.x;
        dot.rectTransform.anchoredPosition = new Vector2(
            Mathf.Clamp(x, -half, half), Mathf.Clamp(y, -half, half));
    }

    private Image CreateDot(string dotName, Color color, float size)
    {
        GameObject obj = new GameObject(dotName,
            typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        obj.transform.SetParent(dotContainer, false);
        Image image = obj.GetComponent<Image>();
        image.color = color;
        // Dots are not raycast targets, so they never block clicks on UI beneath the map.
        image.raycastTarget = false;

        RectTransform rt = image.rectTransform;
        // Centre anchors make anchoredPosition an offset from the container's centre, which is
        // what Place computes.
        rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(size, size);
        return image;
    }
}
