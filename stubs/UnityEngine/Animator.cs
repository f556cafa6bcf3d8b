// Stand-in for UnityEngine.Animator, AnimatorStateInfo and HumanBodyBones: held only. Parameters and the state that
// Play starts are kept; nothing is animated. The humanoid rig's bones are the transforms host/ maps.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HumanBodyBones
    {
        Hips = 0, LeftUpperLeg = 1, RightUpperLeg = 2, LeftLowerLeg = 3, RightLowerLeg = 4, LeftFoot = 5, RightFoot = 6,
        Spine = 7, Chest = 8, Neck = 9, Head = 10, LeftShoulder = 11, RightShoulder = 12, LeftUpperArm = 13,
        RightUpperArm = 14, LeftLowerArm = 15, RightLowerArm = 16, LeftHand = 17, RightHand = 18
    }

    public struct AnimatorStateInfo
    {
        internal int Hash;

        public bool IsName(string name) => Hash == Animator.StringToHash(name);
    }

    public class Animator : Behaviour
    {
        [SerializeField] private Transform[] m_HumanBones = new Transform[19];
        [SerializeField] private float m_Speed = 1f;
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> integers = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        private readonly Dictionary<int, int> states = new Dictionary<int, int>();

        /// <summary>FNV-1a of the name: stable across runs.</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name) hash = (hash ^ c) * 16777619;
                return (int)hash;
            }
        }

        public float speed { get => m_Speed; set => m_Speed = value; }
        /// <summary>The stand-in's controllers have one layer and the default human's scale.</summary>
        public int layerCount => 1;
        public float humanScale => 1f;
        public bool isHuman => m_HumanBones[(int)HumanBodyBones.Hips] != null;

        public void SetFloat(int id, float value) => floats[id] = value;
        public void SetInteger(int id, int value) => integers[id] = value;
        public void SetBool(int id, bool value) => bools[id] = value;
        public void SetTrigger(int id) => bools[id] = true;
        public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;
        public void Play(int stateNameHash, int layer, float normalizedTime) => states[layer] = stateNameHash;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
            => new AnimatorStateInfo { Hash = states.TryGetValue(layerIndex, out int hash) ? hash : 0 };

        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => m_HumanBones[(int)humanBoneId];

        /// <summary>Not a Unity API: host/ maps a bone of the humanoid rig, as an avatar does.</summary>
        public void SetBoneTransform(HumanBodyBones humanBoneId, Transform bone) => m_HumanBones[(int)humanBoneId] = bone;
    }
}
