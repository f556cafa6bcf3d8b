using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Yerleştirilmiş iki barikat arasındaki boşluk kapatma mesafesinden kısaysa aralarına NavMesh'i
/// oyan görünmez bir dolgu engeli koyar; zombiler aradaki dar boşluktan geçemez.
/// </summary>
public static class BarricadeGaps
{
    private const string FillerName = "BarricadeGapFill";
    private const float FillerWidth = 0.5f;
    private const float FillerHeight = 1.5f;
    private const float FillerOverlap = 0.3f;     // dolgunun iki uçta barikatların içine taşma payı

    private static readonly List<Barricade> placed = new List<Barricade>();
    private static readonly List<GameObject> fillers = new List<GameObject>();

    public static void SetPlaced(Barricade barricade, bool isPlaced)
    {
        // Removing first keeps a barricade from being listed twice.
        placed.Remove(barricade);
        if (isPlaced)
        {
            placed.Add(barricade);
        }
        Rebuild();
    }

    public static void Remove(Barricade barricade)
    {
        // A barricade that was never placed has no fillers to rebuild.
        if (!placed.Remove(barricade))
        {
            return;
        }

        // Sahne kapanırken dolgular yeniden kurulmaz
        if (barricade.gameObject.scene.isLoaded)
        {
            Rebuild();
        }
    }

    private static void Rebuild()
    {
        // Every change rebuilds all fillers, checking each pair of placed barricades.
        foreach (GameObject filler in fillers)
        {
            if (filler != null)
            {
                // Destroy is deferred to the end of the frame, so old and new fillers briefly
                // exist together.
                Object.Destroy(filler);
            }
        }
        fillers.Clear();

        // Yok edilmiş barikatlar listeden atılır
        placed.RemoveAll(barricade => barricade == null);

        // ClosestPoint güncel dönüşümleri kullansın diye
        Physics.SyncTransforms();

        for (int i = 0; i < placed.Count; i++)
        {
            for (int j = i + 1; j < placed.Count; j++)
            {
                TryFill(placed[i], placed[j]);
            }
        }
    }

    // İki gövdenin birbirine en yakın noktaları birkaç adımda yaklaşık bulunur; aradaki yatay boşluk
    // kapatma mesafesindeyse oraya bir dolgu engeli konur
    private static void TryFill(Barricade a, Barricade b)
    {
        Vector3 pointA = a.Body.ClosestPoint(b.Body.bounds.center);
        Vector3 pointB = b.Body.ClosestPoint(pointA);

        // Each round projects onto the other box and moves the two points closer to the nearest
        // pair.
        for (int i = 0; i < 3; i++)
        {
            pointA = a.Body.ClosestPoint(pointB);
            pointB = b.Body.ClosestPoint(pointA);
        }

        Vector3 gap = pointB - pointA;
        // Only the horizontal distance counts, so a height difference does not stop the filling.
        gap.y = 0.0f;
        float gapLength = gap.magnitude;
        // Gaps under 0.01 count as touching. Only a's GapClose is used.
        if (gapLength < 0.01f || gapLength > a.GapClose)
        {
            return;
        }

        // The filler stands on the lower of the two pivots.
        float bottom = Mathf.Min(a.transform.position.y, b.transform.position.y);
        var filler = new GameObject(FillerName);
        filler.transform.SetPositionAndRotation(
            new Vector3((pointA.x + pointB.x) * 0.5f, bottom + FillerHeight * 0.5f, (pointA.z + pointB.z) * 0.5f),
            Quaternion.LookRotation(gap / gapLength));

        var obstacle = filler.AddComponent<NavMeshObstacle>();
        obstacle.shape = NavMeshObstacleShape.Box;
        // For example, a 1.0 gap gives a filler 1.6 long, reaching 0.3 into each barricade.
        obstacle.size = new Vector3(FillerWidth, FillerHeight, gapLength + FillerOverlap * 2.0f);
        // Carving cuts the NavMesh itself, so agents path around the filler.
        obstacle.carving = true;

        fillers.Add(filler);
    }
}
