// The scene "Samples": the project's sample components, which the game's scenes don't use, each placed once as
// their own example scenes would hold them. Started with `-scene Samples`.
using UnityEngine;

namespace GameHost
{
    internal static class SampleScene
    {
        public static void Build()
        {
            Parts.Add<MoveMe>("MoveMe");

            GameObject wheel = Parts.Node("Wheel", null, new Vector3(3f, 0.5f, 0f));
            wheel.AddComponent<Rigidbody>();
            var controller = wheel.AddComponent<ExampleWheelController>();
            controller.acceleration = 1f;
            controller.motionVectorRenderer = Parts.Visual("Tyre", wheel.transform, Vector3.zero, Vector3.one, Color.black);

            GameObject target = Parts.Node("Target", null, new Vector3(0f, 0f, 10f));
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            camera.AddComponent<CameraMouseRotate>().target = target.transform;

            var readme = ScriptableObject.CreateInstance<Readme>();
            readme.title = "Örnekler";
            readme.sections = new[] { new Readme.Section { heading = "Tuşlar", text = "W A S D küpü, oklar tekerleği sürer; fare kamerayı döndürür." } };
        }
    }
}
