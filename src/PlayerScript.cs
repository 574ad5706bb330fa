/*
 * Moves the locally owned character with a CharacterController, steering relative to the main
 * camera and applying gravity. Start gives the owner's free-look camera a high priority and caches
 * the camera transform. For the owner only, Update runs JumpAndGravity, GroundCheck and Move in
 * that order, so gravity uses the grounded flag from the previous frame. Move reads input only on
 * the ground and turns it into a facing angle through RotateDirection, which also sets the move
 * direction.
 */
using UnityEngine;
using Unity.Netcode;
using Cinemachine;

[RequireComponent(typeof(CharacterController))]
public class PlayerScript: NetworkBehaviour
{
    [SerializeField] CinemachineFreeLook myCamera;
    public float gravity = -15f , verticalVelocity;

    private float characterSpeed = 6f;
    private float turnSmoothness = .1f;
    Transform cam;
    float speed, horizontal, vertical, walkValue, walkBlend,camY , targetangle , turnSmoothVelocity;
    bool isGrounded , isClimbing;
    CharacterController player;
    RaycastHit hit;
    Vector3 moveDir;
    Vector3 directionNotPressed;

    private void OnEnable()
    {
        // The main camera is looked up when the player starts and again on every scene load, since
        // the old one may be gone.
        // Move reads it for camera-relative input.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += sceneloaded;
    }

    private void OnDisable()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= sceneloaded;
    }

    private void sceneloaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Transform>();
    }

    void Start()
    {
        if(IsOwner)
        {
            // Cinemachine follows the live virtual camera with the highest priority, so 100 puts
            // this camera ahead of any with a lower priority.
            myCamera.Priority = 100;
        }
        
        player = GetComponent<CharacterController>();
        cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Transform>();
    }

    // Update is called once per frame
    void Update()
    {
        if (!IsOwner) return;

        JumpAndGravity();
        GroundCheck();
        Move();
    }
    private void RotateDirection(Vector3 direction,float camY)
    {
        // For example, input (1,0,0) gives Atan2(1,0) = 90 degrees, and with a camera yaw of 30
        // the target becomes 120 degrees.
        targetangle = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg + camY;
        var angle = Mathf.SmoothDampAngle(transform.eulerAngles.y, targetangle, ref turnSmoothVelocity, turnSmoothness);

        transform.rotation = Quaternion.Euler(0f, angle, 0f);
        moveDir = Quaternion.Euler(0f, angle, 0f) * Vector3.forward;
    }

    private void JumpAndGravity()
    {
        if (isClimbing) return;

        if (isGrounded && verticalVelocity < 0)
        {
            // Holds a small downward speed on the ground so the controller keeps touching it; with
            // gravity at -15 and a 0.02 s frame, this gives -2.3.
            verticalVelocity = -2f;
        }

        verticalVelocity += gravity * Time.deltaTime;
        player.Move(new Vector3(0f, verticalVelocity, 0) * Time.deltaTime);
    }
   
    private void GroundCheck()
    {
        isGrounded = player.isGrounded;
    }

    private void Move()
    {
        if (isClimbing) return;

        // Input is read only on the ground, so in the air the last values keep steering.
        if(isGrounded)
        {
            horizontal = Input.GetAxisRaw("Horizontal");
            vertical = Input.GetAxisRaw("Vertical");
        }
       
        Vector3 direction = new Vector3(horizontal, 0f, vertical).normalized;

        if(direction.magnitude > .1f)
        {
            walkValue = 1f;
            camY = cam.eulerAngles.y;
            RotateDirection(direction, camY);
            speed = characterSpeed;
            // Keeps the last pressed direction so that the idle branch goes on facing that way,
            // using the stored camY.
            directionNotPressed = new Vector3(horizontal, 0f, vertical).normalized;
            player.Move(moveDir.normalized * speed * Time.deltaTime);
        }
        else
        {
            walkValue = 0f;
            RotateDirection(directionNotPressed,camY);
            speed = 0f;
        }

        if (walkBlend != walkValue)
        {
            // Eases the blend toward 0 or 1 and snaps it once it is within 0.01; for example,
            // 0.995 becomes 1.
            walkBlend = Mathf.Lerp(walkBlend, walkValue, Time.deltaTime * 10f);

            if (walkBlend < .01f) walkBlend = 0;
            if (walkBlend > .99f) walkBlend = 1;
        }

    }
}
