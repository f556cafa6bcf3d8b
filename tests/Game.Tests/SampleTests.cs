// S1: the sample components work on the stand-in in the start program's scene "Samples", driven by its input
// devices and engine loop.
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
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
            GameHost.Scenes.Register();
            SceneManager.LoadScene("Samples");
            Frames(1);
            var mover = Object.FindAnyObjectByType<MoveMe>();
            Rigidbody body = Object.FindAnyObjectByType<ExampleWheelController>().GetComponent<Rigidbody>();
            var rotate = Object.FindAnyObjectByType<CameraMouseRotate>();
            Vector3 moverStart = mover.transform.position, cameraStart = rotate.transform.position;

            InputDriver.SetButton("w", true);
            InputDriver.SetButton("upArrow", true);
            InputDriver.AddPointerDelta(new Vector2(-20f, 0f));
            Frames(30);
            InputDriver.SetButton("w", false);
            InputDriver.SetButton("upArrow", false);
            Frames(1);

            Assert.InRange(mover.transform.position.z - moverStart.z, 0.9f, 1.1f);
            Assert.True(body.angularVelocity.x < 0f);
            // A wheel turned to face along x still reads the spin about its own axis.
            body.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            body.angularVelocity = Vector3.zero;
            InputDriver.SetButton("upArrow", true);
            Frames(1);
            InputDriver.SetButton("upArrow", false);
            Renderer tyre = Object.FindAnyObjectByType<ExampleWheelController>().motionVectorRenderer;
            // One frame's push of 1 about its own x: a motion amount of 1/100.
            Assert.InRange(tyre.material.GetFloat(Shader.PropertyToID("_MotionAmount")), 0.009f, 0.011f);
            // Mouse X moved left, so the camera drifts right around its target.
            Assert.True(rotate.transform.position.x > cameraStart.x);
        }
    }
}
