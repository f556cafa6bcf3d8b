/*
 * Turns a humanoid Animator's skeleton into a ragdoll on demand. TryActivate checks a cap shared
 * by all instances and the required bones, disables the animator, and calls Build to add
 * colliders, rigidbodies and CharacterJoints to eleven bones. It then applies velocity pushes
 * shaped by bullet or explosion hits. Freeze later makes the bodies kinematic, disables colliders
 * and releases this instance's slot in the shared count. DetachBranch strips joints, colliders and
 * bodies from one subtree and also removes them from the lists Freeze walks.
 */
using System.Collections.Generic;
using UnityEngine;

public class ZombieRagdoll : MonoBehaviour
{
    /// <summary>
    /// Split across bones by the share column in Build. The shares add up to 0.94, so the default
    /// 70 gives a total of 65.8 in rigidbody mass.
    /// </summary>
    [SerializeField] private float totalMass = 70f;
    [SerializeField] private float bulletPush = 2.6f;
    [SerializeField] private float explosionPush = 3.8f;
    [SerializeField] private float explosionLift = 4.2f;
    /// <summary>
    /// Checked per instance against the static activeCount, so each ragdoll compares its own limit
    /// with the global number currently active.
    /// </summary>
    [SerializeField] private int maxActiveRagdolls = 20;
    private readonly List<Rigidbody> bodies = new();
    private readonly List<Collider> colliders = new();
    /// <summary>
    /// Push, AddCapsule and Build read these bones without null checks, so TryActivate refuses the
    /// ragdoll if any one is missing. Neck is not listed because Build falls back to the head.
    /// </summary>
    private static readonly HumanBodyBones[] requiredBones =
    {
        HumanBodyBones.Hips, HumanBodyBones.Spine, HumanBodyBones.Head, HumanBodyBones.LeftUpperArm,
        HumanBodyBones.LeftLowerArm, HumanBodyBones.LeftHand, HumanBodyBones.RightUpperArm, HumanBodyBones.RightLowerArm,
        HumanBodyBones.RightHand, HumanBodyBones.LeftUpperLeg, HumanBodyBones.LeftLowerLeg, HumanBodyBones.LeftFoot,
        HumanBodyBones.RightUpperLeg, HumanBodyBones.RightLowerLeg, HumanBodyBones.RightFoot
    };
    /// <summary>
    /// Number of instances with active set, shared by all ZombieRagdolls.
    /// </summary>
    private static int activeCount;
    /// <summary>
    /// True while this instance is counted in activeCount, so Freeze and OnDestroy decrement it at
    /// most once between them.
    /// </summary>
    private bool active;

    public bool TryActivate(Animator animator, Vector3 hitDirection, bool explosive)
    {
        if (animator == null || !animator.isHuman || activeCount >= maxActiveRagdolls)
            return false;
        foreach (HumanBodyBones required in requiredBones)
            if (animator.GetBoneTransform(required) == null) return false;

        active = true;
        activeCount++;
        // Animation must stop before the bones receive physics, or the Animator would keep
        // overwriting their transforms.
        animator.enabled = false;
        Build(animator);
        // Only the horizontal part of the hit counts. If its squared length is 0.0001 or less
        // (length up to 0.01), the body is pushed backward from its facing instead.
        hitDirection.y = 0f;
        Vector3 push = hitDirection.sqrMagnitude > 0.0001f ? hitDirection.normalized : -animator.transform.forward;
        if (explosive)
        {
            // Every body gets the same velocity change, e.g. 3.8 horizontally plus 4.2 upward by
            // default. Spine and head then receive extra pushes on top of that.
            foreach (Rigidbody body in bodies)
                body.AddForce(push * explosionPush + Vector3.up * explosionLift, ForceMode.VelocityChange);
            Push(animator, HumanBodyBones.Spine, push * explosionPush * 0.6f + Vector3.up);
            Push(animator, HumanBodyBones.Head, push * explosionPush * 0.8f);
        }
        else
        {
            // Only five bones are pushed, scaled from head to hips (2.99, 2.6, 1.95, 1.95, 0.65
            // with bulletPush 2.6), so the upper body tips first.
            Push(animator, HumanBodyBones.Spine, push * bulletPush);
            Push(animator, HumanBodyBones.Head, push * bulletPush * 1.15f);
            Push(animator, HumanBodyBones.LeftUpperArm, push * bulletPush * 0.75f);
            Push(animator, HumanBodyBones.RightUpperArm, push * bulletPush * 0.75f);
            Push(animator, HumanBodyBones.Hips, push * bulletPush * 0.25f);
        }
        return true;
    }

    public void Freeze()
    {
        // Safe to call more than once. The slot is released only on the first call, and later
        // calls just reapply kinematic and disabled states.
        if (active) { active = false; activeCount--; }
        foreach (Rigidbody body in bodies)
        {
            body.interpolation = RigidbodyInterpolation.None;
            body.isKinematic = true;
        }
        foreach (Collider collider in colliders) collider.enabled = false;
    }

    public void DetachBranch(Transform branch)
    {
        // Joints are removed immediately because a joint needs its Rigidbody, and a Rigidbody
        // cannot be destroyed while one still depends on it. Colliders and bodies are also dropped
        // from the lists so Freeze never touches destroyed components.
        foreach (CharacterJoint joint in branch.GetComponentsInChildren<CharacterJoint>()) DestroyImmediate(joint);
        foreach (Collider collider in branch.GetComponentsInChildren<Collider>())
        {
            colliders.Remove(collider);
            Destroy(collider);
        }
        foreach (Rigidbody body in branch.GetComponentsInChildren<Rigidbody>())
        {
            bodies.Remove(body);
            DestroyImmediate(body);
        }
    }

    /// <summary>
    /// Runs at play start so the static count begins at zero even when static fields survive
    /// between sessions.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetCount() => activeCount = 0;

    /// <summary>
    /// Releases the slot if the ragdoll is destroyed before Freeze.
    /// </summary>
    private void OnDestroy()
    {
        if (active) activeCount--;
    }

    /// <summary>
    /// Valid only for bones in the parts table, since only those receive a Rigidbody in Build.
    /// </summary>
    private void Push(Animator animator, HumanBodyBones bone, Vector3 velocity)
        => animator.GetBoneTransform(bone).GetComponent<Rigidbody>().AddForce(velocity, ForceMode.VelocityChange);

    private void Build(Animator a)
    {
        // NameToLayer returns -1 when no layer has that name; in that case bone layers are left
        // unchanged.
        int corpseLayer = LayerMask.NameToLayer("Corpse");
        Transform hips = a.GetBoneTransform(HumanBodyBones.Hips);
        Transform spine = a.GetBoneTransform(HumanBodyBones.Spine);
        Transform head = a.GetBoneTransform(HumanBodyBones.Head);
        Transform neck = a.GetBoneTransform(HumanBodyBones.Neck);
        // With no neck bone, the distance below is zero, so the head radius becomes 0.05.
        if (neck == null) neck = head;
        Transform leftArm = a.GetBoneTransform(HumanBodyBones.LeftUpperArm);
        Transform rightArm = a.GetBoneTransform(HumanBodyBones.RightUpperArm);
        Transform leftLeg = a.GetBoneTransform(HumanBodyBones.LeftUpperLeg);
        Transform rightLeg = a.GetBoneTransform(HumanBodyBones.RightUpperLeg);
        // The hip box spans the hips, both upper legs and the spine, and the torso box spans the
        // spine, both upper arms and the neck, each padded on every side.
        AddBox(hips, new[] { hips, leftLeg, rightLeg, spine }, 0.06f);
        AddBox(spine, new[] { spine, leftArm, rightArm, neck }, 0.05f);
        SphereCollider headCollider = head.gameObject.AddComponent<SphereCollider>();
        // Example: a neck-to-head distance of 0.1 gives 0.1 × 1.2 + 0.05 = 0.17 world units.
        // Dividing by lossyScale.x converts this to the head's local scale, and the centre is
        // raised by 0.7 of the radius along the character's up.
        float headRadius = Vector3.Distance(neck.position, head.position) * 1.2f + 0.05f;
        headCollider.radius = headRadius / head.lossyScale.x;
        headCollider.center = head.InverseTransformPoint(head.position + a.transform.up * headRadius * 0.7f);
        colliders.Add(headCollider);
        AddCapsule(a, HumanBodyBones.LeftUpperLeg, HumanBodyBones.LeftLowerLeg, 0.2f);
        AddCapsule(a, HumanBodyBones.RightUpperLeg, HumanBodyBones.RightLowerLeg, 0.2f);
        AddCapsule(a, HumanBodyBones.LeftLowerLeg, HumanBodyBones.LeftFoot, 0.15f);
        AddCapsule(a, HumanBodyBones.RightLowerLeg, HumanBodyBones.RightFoot, 0.15f);
        AddCapsule(a, HumanBodyBones.LeftUpperArm, HumanBodyBones.LeftLowerArm, 0.2f);
        AddCapsule(a, HumanBodyBones.RightUpperArm, HumanBodyBones.RightLowerArm, 0.2f);
        AddCapsule(a, HumanBodyBones.LeftLowerArm, HumanBodyBones.LeftHand, 0.18f);
        AddCapsule(a, HumanBodyBones.RightLowerArm, HumanBodyBones.RightHand, 0.18f);
        (HumanBodyBones bone, HumanBodyBones parent, float mass)[] parts =
        {
            (HumanBodyBones.Hips, HumanBodyBones.Hips, 0.2f), (HumanBodyBones.Spine, HumanBodyBones.Hips, 0.2f),
            (HumanBodyBones.Head, HumanBodyBones.Spine, 0.08f), (HumanBodyBones.LeftUpperLeg, HumanBodyBones.Hips, 0.1f),
            (HumanBodyBones.RightUpperLeg, HumanBodyBones.Hips, 0.1f),
            (HumanBodyBones.LeftLowerLeg, HumanBodyBones.LeftUpperLeg, 0.06f),
            (HumanBodyBones.RightLowerLeg, HumanBodyBones.RightUpperLeg, 0.06f),
            (HumanBodyBones.LeftUpperArm, HumanBodyBones.Spine, 0.04f),
            (HumanBodyBones.RightUpperArm, HumanBodyBones.Spine, 0.04f),
            (HumanBodyBones.LeftLowerArm, HumanBodyBones.LeftUpperArm, 0.03f),
            (HumanBodyBones.RightLowerArm, HumanBodyBones.RightUpperArm, 0.03f)
        };
        // First pass gives every bone its Rigidbody. The joints are added in a second pass because
        // each joint's connectedBody must already exist on its parent bone. Hips lists itself as
        // parent only to fill the tuple.
        foreach ((HumanBodyBones bone, _, float share) in parts)
        {
            GameObject part = a.GetBoneTransform(bone).gameObject;
            if (corpseLayer >= 0) part.layer = corpseLayer;
            Rigidbody rigidbody = part.AddComponent<Rigidbody>();
            rigidbody.mass = totalMass * share;
            rigidbody.solverIterations = 12;
            rigidbody.linearDamping = 0.05f;
            rigidbody.angularDamping = 0.8f;
            rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
            // Bodies are light and fast-moving, so continuous speculative detection and 12 solver
            // iterations reduce tunnelling and joint stretch. Depenetration is capped at 3 so
            // overlapping limbs do not fling apart.
            rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
            rigidbody.maxDepenetrationVelocity = 3f;
            bodies.Add(rigidbody);
        }
        // Joint axes come from the character root's orientation at build time and are converted
        // into each bone's local space when assigned.
        Vector3 right = a.transform.right, forward = a.transform.forward, up = a.transform.up;
        foreach ((HumanBodyBones bone, HumanBodyBones parent, _) in parts)
        {
            if (bone == HumanBodyBones.Hips) continue;
            // Defaults apply to any bone not named in the switch; all bones in the table except
            // hips are named.
            float low = -30f, high = 30f, swing1 = 30f, swing2 = 30f;
            Vector3 axis = right, swing = forward;
            switch (bone)
            {
                case HumanBodyBones.LeftLowerLeg:
                case HumanBodyBones.RightLowerLeg:
                    low = -5f; high = 120f; swing1 = 5f; swing2 = 5f; break;
                case HumanBodyBones.LeftUpperLeg:
                case HumanBodyBones.RightUpperLeg:
                    low = -90f; high = 25f; swing1 = 30f; swing2 = 15f; break;
                case HumanBodyBones.Spine:
                    low = -35f; high = 35f; swing1 = 20f; swing2 = 20f; break;
                case HumanBodyBones.Head:
                    low = -40f; high = 40f; swing1 = 30f; swing2 = 30f; break;
                case HumanBodyBones.LeftUpperArm:
                case HumanBodyBones.RightUpperArm:
                    axis = forward; swing = up; low = -80f; high = 60f; swing1 = 80f; swing2 = 50f; break;
                case HumanBodyBones.LeftLowerArm:
                    // The two lower arms have mirrored twist ranges (-10..120 versus -120..10), so
                    // both elbows bend the same way about the shared up axis.
                    axis = up; swing = forward; low = -10f; high = 120f; swing1 = 10f; swing2 = 10f; break;
                case HumanBodyBones.RightLowerArm:
                    axis = up; swing = forward; low = -120f; high = 10f; swing1 = 10f; swing2 = 10f; break;
            }
            Transform part = a.GetBoneTransform(bone);
            CharacterJoint joint = part.gameObject.AddComponent<CharacterJoint>();
            joint.connectedBody = a.GetBoneTransform(parent).GetComponent<Rigidbody>();
            joint.enablePreprocessing = false;
            joint.enableProjection = true;
            joint.axis = part.InverseTransformDirection(axis).normalized;
            joint.swingAxis = part.InverseTransformDirection(swing).normalized;
            joint.lowTwistLimit = new SoftJointLimit { limit = low };
            joint.highTwistLimit = new SoftJointLimit { limit = high };
            joint.swing1Limit = new SoftJointLimit { limit = swing1 };
            joint.swing2Limit = new SoftJointLimit { limit = swing2 };
        }
    }

    /// <summary>
    /// Builds the capsule on the from bone and aims it at the to bone. The axis is the local
    /// component with the largest magnitude: e.g. local (0.02, -0.3, 0.05) gives y. The capsule is
    /// centred halfway along, and its height and radius come from the segment length.
    /// </summary>
    private void AddCapsule(Animator a, HumanBodyBones from, HumanBodyBones to, float radiusRatio)
    {
        Transform owner = a.GetBoneTransform(from);
        Vector3 local = owner.InverseTransformPoint(a.GetBoneTransform(to).position);
        int direction = 0;
        if (Mathf.Abs(local.y) > Mathf.Abs(local[direction])) direction = 1;
        if (Mathf.Abs(local.z) > Mathf.Abs(local[direction])) direction = 2;
        CapsuleCollider collider = owner.gameObject.AddComponent<CapsuleCollider>();
        collider.direction = direction;
        collider.center = local * 0.5f;
        collider.height = local.magnitude;
        collider.radius = local.magnitude * radiusRatio;
        colliders.Add(collider);
    }

    /// <summary>
    /// The bounds start as a zero-size box at the first point and grow to enclose all points in
    /// owner space. Padding is added to both sides and converted to local units by lossyScale.x,
    /// e.g. 0.06 at scale 1 adds 0.12 to each size axis.
    /// </summary>
    private void AddBox(Transform owner, Transform[] points, float padding)
    {
        Bounds bounds = new(owner.InverseTransformPoint(points[0].position), Vector3.zero);
        foreach (Transform point in points) bounds.Encapsulate(owner.InverseTransformPoint(point.position));
        BoxCollider collider = owner.gameObject.AddComponent<BoxCollider>();
        collider.center = bounds.center;
        collider.size = bounds.size + Vector3.one * (padding * 2f / owner.lossyScale.x);
        colliders.Add(collider);
    }
}
