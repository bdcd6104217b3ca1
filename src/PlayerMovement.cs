using UnityEngine;

public class PlayerMovement : MonoBehaviour
{
    private Rigidbody rb;
    private float v;
    private float h;
    private Vector3 moveDir;
    private float xRot;
    /// <summary>
    /// Mouse X gathered over the frames since the last physics step.
    /// </summary>
    private float mouseX;

    [SerializeField] private float speed = 5f;
    [SerializeField] private float rotSpeed = 5f;
    /// <summary>
    /// The layer whose objects play the collision sound, compared directly with GameObject.layer.
    /// </summary>
    private int collisionSoundLayer = 8;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
    }

    void Update()
    {
        PlayerInput();
    }

    /// <summary>
    /// Rotation runs before movement so TransformDirection uses this step's heading.
    /// </summary>
    void FixedUpdate()
    {
        PlayerRotation();
        Movement();
    }

    private void Movement()
    {
        moveDir = new Vector3(h, 0f, v);
        // With speed 5 and a 0.02 s step, full axis input moves 0.1 units per step.
        rb.MovePosition(rb.position + transform.TransformDirection(moveDir) * speed * Time.fixedDeltaTime);
    }

    private void PlayerInput()
    {
        v = Input.GetAxis("Vertical");
        h = Input.GetAxis("Horizontal");
        // Mouse X is this frame's delta, so each frame's is added once, however many physics steps
        // the frame holds.
        mouseX += Input.GetAxis("Mouse X");
    }

    private void PlayerRotation()
    {
        xRot += mouseX * rotSpeed;
        mouseX = 0f;

        Quaternion yRotation = Quaternion.Euler(0f, xRot, 0f);

        transform.rotation = yRotation;
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.layer == collisionSoundLayer)
        {
            AudioManager.instance.PlayClip(3, transform.position);
        }
    }
}
