// S1: the sample components work on the stand-in, driven by its input devices and engine loop.
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class SampleTests
    {
        private static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Engine.Frame();
        }

        [Fact]
        public void MoveMeWheelAndCameraFollowTheirKeysAndMouse()
        {
            var mover = new GameObject("Mover").AddComponent<MoveMe>();
            var wheel = new GameObject("Wheel");
            Rigidbody body = wheel.AddComponent<Rigidbody>();
            wheel.AddComponent<ExampleWheelController>().acceleration = 1f;
            var target = new GameObject("Target");
            target.transform.position = new Vector3(0f, 0f, 10f);
            var rotate = new GameObject("Camera").AddComponent<CameraMouseRotate>();
            rotate.target = target.transform;

            InputDriver.SetButton("w", true);
            InputDriver.SetButton("upArrow", true);
            InputDriver.AddPointerDelta(new Vector2(-20f, 0f));
            Frames(30);
            InputDriver.SetButton("w", false);
            InputDriver.SetButton("upArrow", false);
            Frames(1);

            Assert.InRange(mover.transform.position.z, 0.9f, 1.1f);
            Assert.True(body.angularVelocity.x < 0f);
            // Mouse X moved left, so the camera drifts right around its target.
            Assert.True(rotate.transform.position.x > 0f);

            Object.DestroyImmediate(mover.gameObject);
            Object.DestroyImmediate(wheel);
            Object.DestroyImmediate(target);
            Object.DestroyImmediate(rotate.gameObject);
        }
    }
}
