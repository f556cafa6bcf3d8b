/*
 * Walks a menu zombie in a straight line along its facing direction, wrapping back to the start
 * after pathLength units for an endless walk. Each instance starts at a random point on its path,
 * so several zombies do not move in step.
 */
using UnityEngine;

/// <summary>Ana menüde bekleme oyalayan zombi: düz çizgide yürür, şerit başına dönünce aynı yolda yürümeye baştan başlar.</summary>
public class MenuZombie : MonoBehaviour
{
    private static readonly int SpeedId = Animator.StringToHash("Speed");
    private static readonly int WalkSpeedId = Animator.StringToHash("WalkSpeed");

    [SerializeField] private Animator animator;
    [SerializeField] private float speed = 0.6f;
    [SerializeField] private float pathLength = 14f;

    private Vector3 start;
    private float travelled;

    private void Start()
    {
        start = transform.position;
        travelled = Random.Range(0f, pathLength);
        // The animator gets the move speed and a fixed walk playback rate once; they are not
        // updated later.
        animator.SetFloat(SpeedId, speed);
        animator.SetFloat(WalkSpeedId, 0.7f);
    }

    private void Update()
    {
        // The modulo wraps the distance: with speed 0.6 and pathLength 14, one lap takes about 23
        // seconds.
        travelled = (travelled + speed * Time.deltaTime) % pathLength;
        // Uses the current forward vector each frame, so rotating the object changes the path
        // direction.
        transform.position = start + transform.forward * travelled;
    }
}
