/*
 * Moves the object in a circle around its parent's local origin. Each frame it advances an angle
 * by angleSpeed degrees per second and places the object at radius R. When their flags are set,
 * Update first swings R between R_Min and R_Max and angleSpeed between angleSpeedMin and
 * angleSpeedMax, then moves the object. None of these steps run while isMoving is false. AnimHide
 * ends the orbit by detaching the object and throwing it with physics before destroying it, and
 * the remaining methods swap the child Image's sprite or toggle the trail.
 */
using UnityEngine;
using UnityEngine.UI;

public class OrbitalController : MonoBehaviour
{
    public Image mImage;
    /// <summary>
    /// Positive values turn counter-clockwise and negative ones clockwise, since the angle goes
    /// straight into Cos and Sin.
    /// </summary>
    public float angleSpeed = 90f;//90 degree per second
    public float angleSpeedMax = 90f;
    public float angleSpeedMin = 10f;
    public bool isMoving=false;
    public bool IsAngleVariant = false;
    public bool IsAngleGrow = true;
    public float angleSpeedVarient = 30f;
    public float R = 1.0f;
    public float R_Max = 1.0f;
    public float R_Min = 0.5f;
    public bool R_Grow = true;
    public float speedVariantR = 1f;


    /// <summary>
    /// Degrees from +x, wrapped by UpdateMoving so it stays near the range -360 to 360.
    /// </summary>
    public float currentAngle;

    public bool R_variant = false;

    /// <summary>
    /// Cached in Awake; when there is no TrailRenderer it stays null and the trail methods do
    /// nothing.
    /// </summary>
    private TrailRenderer mTrailRender;

    void Start()
    {
        Vector2 vector2A = new Vector2(this.transform.localPosition.x, this.transform.localPosition.y);
        Vector2 vector2B = new Vector2(1, 0);
        // SignedAngle gives a value from -180 to 180, so a local position of (0,1) starts the
        // orbit at 90.
        currentAngle = Vector2.SignedAngle(vector2B, vector2A);;
        StartMove();
    }

    private void Awake()
    {
        mTrailRender = GetComponent<TrailRenderer>();
    }

    void Update()
    {
        // Radius and speed change before the move, so this frame's position already uses the new
        // values.
        UpdateR();
        UpdateAngleSpeed();
        UpdateMoving();
    }

    void UpdateMoving()
    {
        if (!isMoving)
        {
            return;
        }
        float nextAngle = Time.deltaTime * angleSpeed;
        Vector2 vector2A = new Vector2(this.transform.localPosition.x, this.transform.localPosition.y);
        // One turn is removed once past 360 either way, so 365 becomes 5, which keeps the float
        // from growing without bound.
        if (Mathf.Abs(currentAngle) > 360)
        {
            if (currentAngle > 0)
            {
                currentAngle -= 360;
            }
            else if (currentAngle < 0)
            {
                currentAngle += 360;
            }
        }
        currentAngle = currentAngle + nextAngle;
        // The position is rebuilt from the angle and R rather than from the last position, so a
        // new R applies at once; z becomes 0 when the Vector2 is converted.
        this.transform.localPosition = GetPositionByAngle(R, currentAngle);
    }

    void UpdateR()
    {
        if (!isMoving || !R_variant)
        {
            return;

        }
        // Ping-pong: with R at 0.5 and speedVariantR at 1, R reaches an R_Max of 1.0 after 0.5 s,
        // then shrinks back and flips at R_Min.
        if (R_Grow)
        {
            R += Time.deltaTime * speedVariantR;
            if (R >= R_Max)
            {
                R = R_Max;
                R_Grow = false;
            }
        }
        else
        {
            R -= Time.deltaTime * speedVariantR;
            if (R <= R_Min)
            {
                R = R_Min;
                R_Grow = true;
            }
        }
    }

    void UpdateAngleSpeed()
    {
        if (!isMoving || !IsAngleVariant)
        {
            return;
        }
        // With the defaults of 10 to 90 and 30 per second, one sweep between the limits takes
        // about 2.7 s.
        if (IsAngleGrow)
        {
            angleSpeed += Time.deltaTime * angleSpeedVarient;
            if (angleSpeed >= angleSpeedMax)
            {
                angleSpeed = angleSpeedMax;
                IsAngleGrow = false;
            }
        }
        else
        {
            angleSpeed -= Time.deltaTime * angleSpeedVarient;
            if (angleSpeed <= angleSpeedMin)
            {
                angleSpeed = angleSpeedMin;
                IsAngleGrow = true;
            }
        }
    }

    void StartMove()
    {
        isMoving = true;

        Vector2 vector2A = new Vector2(this.transform.localPosition.x, this.transform.localPosition.y);
        Vector2 vector2B = new Vector2(1, 0);
        // Counter-clockwise from +x, as GetPositionByAngle reads it.
        currentAngle = Vector2.SignedAngle(vector2B, vector2A);
    }

    /// <summary>
    /// Polar to Cartesian, so an R of 2 at 90 degrees gives about (0,2).
    /// </summary>
    public static Vector2 GetPositionByAngle(float R,float angleInDegree)
    {
        float offsetX = R * Mathf.Cos(angleInDegree * Mathf.PI / 180.0f);
        float offsetY = R * Mathf.Sin(angleInDegree * Mathf.PI / 180.0f);
        return new Vector2(offsetX, offsetY);
    }

    public void AnimHide()
    {
        Rigidbody2D rigidbody2d = GetComponent<Rigidbody2D>();
        // Without a Rigidbody2D nothing changes and the orbit continues.
        if (rigidbody2d!=null)
        {
            isMoving = false;
            R_variant = false;
            // The world position is captured before detaching and written back afterwards.
            Vector3 position = transform.position;
            transform.SetParent(null);
            Destroy(this.gameObject, 3.0f);
            transform.position = position;
            rigidbody2d.bodyType = RigidbodyType2D.Dynamic;
            rigidbody2d.gravityScale = 6f;
            // A random speed of up to 20; the y part is mirrored so the throw never starts
            // downward, and the gravity scale of 6 then pulls it down.
            Vector2 launchVelocity = Random.insideUnitCircle * 20f;
            if (launchVelocity.y<0)
            {
                launchVelocity.y = -launchVelocity.y;
            }
            rigidbody2d.velocity = launchVelocity;
            // Disabling the collider stops the falling object from touching or triggering
            // anything.
            GetComponent<Collider2D>().enabled = false;
        }
    }

    /// <summary>
    /// The Image is found among the children on first use and then cached in mImage.
    /// </summary>
    public void LoadImage(string skinName)
    {
        if (mImage==null)
        {
            mImage=GetComponentInChildren<Image>();
        }

        if (mImage!=null)
        {
            mImage.sprite = BallSkinManager.GetSkinSprite(skinName);
        }
    }

    public void SetSprite(Sprite sprite)
    {
        if (mImage == null)
        {
            mImage = GetComponentInChildren<Image>();
        }

        if (mImage != null)
        {
            mImage.sprite = sprite;
        }

    }

    public void HideTrail()
    {
        if (mTrailRender!=null)
        {
            // Clearing drops old points, so the trail does not draw a streak from a stale
            // position.
            mTrailRender.Clear();
            mTrailRender.enabled = false;
        }
    }

    public void ShowTrail()
    {
        if (mTrailRender != null)
        {
            mTrailRender.Clear();
            mTrailRender.enabled = true;
        }
    }
}
