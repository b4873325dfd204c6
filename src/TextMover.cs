/*
 * Moves the object in the x-y plane from the Horizontal and Vertical input axes. GetMobile instead
 * reads the first touch's drag delta, or zero when there is none.
 */
using UnityEngine;

public class TextMover : MonoBehaviour
{
    [SerializeField] private float speed = 30.0f;

    void Update()
    {
        float h, v;

        GetDesktop(out h, out v);

        // With an axis at 1, speed 30 and a 0.02 second frame, the object moves 0.6 units that
        // frame.
        transform.position = transform.position + new Vector3(h, v) * speed * Time.deltaTime;
    }

    void GetMobile(out float h, out float v)
    {
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                Vector2 touchPosition = Input.GetTouch(0).deltaPosition;
                h = touchPosition.x;
                v = touchPosition.y;
                return;
            }
        }

        h = v = 0;
    }

    void GetDesktop(out float h, out float v)
    {
        h = Input.GetAxis("Horizontal");
        v = Input.GetAxis("Vertical");
    }
}
