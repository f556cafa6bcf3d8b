/*
 * Draws short-lived visual effects: Spawn creates a standalone LineRenderer arc between two
 * points, and CreateStream builds a cone particle stream under a muzzle. Each frame an arc redraws
 * its jagged line, and once Lifetime has passed it destroys its own GameObject.
 */
using UnityEngine;

public class LightningArc : MonoBehaviour
{
    private const int Points = 7;
    private const float Lifetime = 0.12f;

    private LineRenderer line;
    private Vector3 start;
    private Vector3 end;
    private float dieTime;

    public static void Spawn(Vector3 from, Vector3 to, Color color)
    {
        var go = new GameObject("LightningArc");
        var arc = go.AddComponent<LightningArc>();
        arc.start = from;
        arc.end = to;
        arc.dieTime = Time.time + Lifetime;

        arc.line = go.AddComponent<LineRenderer>();
        // Both effects read their material from ExtraContent.Instance, so that instance must exist
        // before either is created.
        arc.line.material = ExtraContent.Instance.FxMaterial;
        arc.line.startColor = arc.line.endColor = color;
        arc.line.startWidth = arc.line.endWidth = 0.14f;
        arc.line.positionCount = Points;
        arc.line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        arc.Jitter();
    }

    private void Update()
    {
        if (Time.time >= dieTime)
        {
            Destroy(gameObject);
            return;
        }
        Jitter();
    }

    private void Jitter()
    {
        for (var i = 0; i < Points; i++)
        {
            // With 7 points, t goes 0, 1/6, ... 1, so i = 3 lies at the midpoint.
            var t = i / (float)(Points - 1);
            // The end points stay exactly on from and to; only interior points shift by up to 0.35
            // in any direction.
            Vector3 offset = i == 0 || i == Points - 1
                ? Vector3.zero
                : Random.insideUnitSphere * 0.35f;
            line.SetPosition(i, Vector3.Lerp(start, end, t) + offset);
        }
    }

    public static ParticleSystem CreateStream(Transform muzzle, Color color, float range, float halfAngle)
    {
        var go = new GameObject("Stream");
        go.transform.SetParent(muzzle, false);

        var ps = go.AddComponent<ParticleSystem>();
        // Stopped and cleared right after being added, so the stream comes back not emitting.
        ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        var main = ps.main;
        // Lifetime times speed equals range, so particles travel roughly range before dying: range
        // 18 gives 2 s at speed 9.
        main.startLifetime = range / 9f;
        main.startSpeed = 9f;
        main.startSize = new ParticleSystem.MinMaxCurve(0.25f, 0.6f);
        main.startColor = color;
        // World space lets emitted particles keep their path when the muzzle moves or turns.
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        // At 60 per second, the 150 cap only limits the stream once lifetime passes 2.5 s, which
        // means a range above 22.5.
        main.maxParticles = 150;

        var emission = ps.emission;
        emission.rateOverTime = 60f;

        var shape = ps.shape;
        shape.shapeType = ParticleSystemShapeType.Cone;
        // Keeps the cone angle usable: a half angle of 120 becomes 85, and 0 becomes 1.
        shape.angle = Mathf.Clamp(halfAngle, 1f, 85f);
        shape.radius = 0.05f;

        var size = ps.sizeOverLifetime;
        size.enabled = true;
        // Particles grow from 0.6 to 1.6 of their start size over their life.
        size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.6f));

        var colorOverLifetime = ps.colorOverLifetime;
        colorOverLifetime.enabled = true;
        var gradient = new Gradient();
        // The white colour keys leave startColor unchanged, while alpha fades from 1 to 0 over
        // each particle's life.
        gradient.SetKeys(
            new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
            new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
        colorOverLifetime.color = gradient;

        var renderer = go.GetComponent<ParticleSystemRenderer>();
        renderer.material = ExtraContent.Instance.FxMaterial;

        return ps;
    }
}
