using UnityEngine;
using UnityEngine.EventSystems;

public class CombatInputHandler : MonoBehaviour, IDragHandler, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Pan limits are offsets from the camera position captured in Start, not world coordinates; X
    /// limits both sides equally, Z has separate upper and lower limits.
    /// </summary>
    public float CameraPanLimitX = 2.5f;
    public float CameraPanLimitYUpper = 1.5f;
    public float CameraPanLimitYLower = 1.5f;
    /// <summary>
    /// Negative so the camera moves opposite to the finger drag; 100 pixels of drag move the camera
    /// by -1 unit.
    /// </summary>
    public float CameraPanDamper = -0.01f;

    public float CameraZoomSpeed = 0.1f;

    public float IdleTimeBeforeCameraReset = 1.5f;
    private float resetCameraTimer;
    private bool resetCameraFlg;

    private Vector3 defaultCamPos;

    private bool hasPanned;

    private void Start()
    {
        // The pan limits are measured from this position, so the camera must be at its rest
        // position when this component starts.
        defaultCamPos = Camera.main.transform.position;
    }

    void Update()
    {
        // Detect pinch to zoom
        // If there are two touches on the device...
        if (Input.touchCount == 2 && Combat2.current != null && Combat2.current.CanMoveCamera())
        {
            // Store both touches.
            Touch touchZero = Input.GetTouch(0);
            Touch touchOne = Input.GetTouch(1);

            // Find the position in the previous frame of each touch.
            Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
            Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

            // Find the magnitude of the vector (the distance) between the touches in each frame.
            float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
            float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

            // Find the difference in the distances between each frame.
            float deltaMagnitude = prevTouchDeltaMag - touchDeltaMag;

            // Change the orthographic/field of view size based on the change in distance between the touches.
            Camera.main.fieldOfView += (float)deltaMagnitude * CameraZoomSpeed;

            // Make sure the orthographic/field of view size never gets below what it should be.
            Camera.main.fieldOfView = Mathf.Clamp(Camera.main.fieldOfView, 30.0f, 40.0f);

            // start resetting the camera if it hasn't been started.
            if (!resetCameraFlg)
                resetCameraFlg = true;
            // Every pinch frame restarts the idle countdown, so the reset only starts 1.5 seconds
            // after the last pinch or pan.
            resetCameraTimer = 0f;

            // kill the reset camera coroutine
            if (Combat2.current != null)
                Combat2.current.interuptResetCameraCouroutine = true;

        }

        // check reset camera flg
        if (resetCameraFlg)
        {
            // Counts idle time only while a pinch or pan has set the flag; the flag is cleared
            // once the reset coroutine is requested, so it starts once per idle period.
            resetCameraTimer += Time.deltaTime;
            if (resetCameraTimer >= IdleTimeBeforeCameraReset)
            {
                resetCameraFlg = false;
                resetCameraTimer = 0;

                // start the coroutine.
                if (Combat2.current != null)
                    Combat2.current.StartResetCameraCouroutine();
            }
        }
    }

    public void OnPointerDown(PointerEventData data)
    {
        // reset sleep timeout if the user touches anywhere.
        if (Combat2.current != null)
            Combat2.current.ResetScreenSleepTimeoutCoroutine();

        // Cleared on every press so a release with no drag in between counts as a tap.
        hasPanned = false;

    }

    public void OnPointerUp(PointerEventData data)
    {
        // Everything below goes through Combat2.current, so nothing is done while no combat is
        // running.
        if (Combat2.current == null)
        {
            return;
        }

        // check to see if has raycasts
        if (!hasPanned)
        {
            // check if tap is on one of the grids
            Ray ray = Camera.main.ScreenPointToRay(data.position);

            // Every collider on the ray within 100 units is checked, so overlapping objects cannot
            // hide a grid, and each hit named "GridInfo" sends its own selection.
            foreach (var raycastHit in Physics.RaycastAll(ray, 100))
            {
                if (raycastHit.collider.name == "GridInfo")
                {
                    // send the event to Combat.
                    if (Combat2.current != null && Combat2.current != null)
                        Combat2.current.OnGridSelect(raycastHit.collider.transform.gameObject);
                }
            }
        }

        hasPanned = false;

    }

    public void OnDrag(PointerEventData data)
    {
        // Two-finger input belongs to the pinch zoom in Update and must not also pan the camera.
        if (Input.touchCount > 1)
        {
            return;
        }

        // don't drag if caamera can't be moved.
        if (Combat2.current == null || !Combat2.current.CanMoveCamera())
        {
            return;
        }

        if (data.delta.x != 0 || data.delta.y != 0)
        {
            var deltaX = data.delta.x * CameraPanDamper;
            var deltaY = data.delta.y * CameraPanDamper;

            var newCamPosX = Camera.main.transform.position.x + deltaX;
            var newCamPosZ = Camera.main.transform.position.z + deltaY;

            // A step that would leave the allowed area is dropped whole rather than clamped, so
            // the camera stops a little short of the limit and a fast drag near the edge may not
            // move it.
            if (newCamPosX > defaultCamPos.x + CameraPanLimitX ||
                newCamPosX < defaultCamPos.x - CameraPanLimitX ||
                newCamPosZ > defaultCamPos.z + CameraPanLimitYUpper ||
                newCamPosZ < defaultCamPos.z - CameraPanLimitYLower)
            {

                return;
            }

            // move the camera
            Camera.main.transform.position = new Vector3(newCamPosX,
                                        Camera.main.transform.position.y,
                                        newCamPosZ);

            // start resetting the camera if it hasn't been started.
            if (!resetCameraFlg)
                resetCameraFlg = true;
            resetCameraTimer = 0f;

            // kill the reset camera coroutine
            if (Combat2.current != null)
                Combat2.current.interuptResetCameraCouroutine = true;

            // Set only when the camera really moved, so a drag blocked by the limits still counts
            // as a tap on release.
            hasPanned = true;
        }
    }
}
