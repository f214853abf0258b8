/*
 * Moves a pencil sprite along the line that a DrawingPhysics2D drawer is drawing and rocks it
 * around its starting tilt. Start records that tilt and subscribes to the drawer's events. A draw
 * start shows the pencil at the origin, each drawn segment moves and rocks it, and an end, clear
 * or cancel hides it.
 */
using UnityEngine;

public class PencilDrawController : MonoBehaviour
{
    public bool isDrawing;
    public float inkDrawed;

    public DrawingPhysics2D mDrawer;

    SpriteRenderer mSpriteRender;

    //angle hướng vẽ
    public float originAngle = 30;
    public float deltaAngle = 30;

    float speedAngle = 360;

    public bool isGrowAngle = true;

	// Use this for initialization
	void Start ()
    {
        originAngle = transform.rotation.eulerAngles.z;

        mDrawer.OnDrawLine += DrawWithLength;
        mDrawer.OnDrawStart += StartDraw;
        mDrawer.OnDrawEnd += StopDraw;
        mDrawer.OnDrawClear += StopDraw;
        mDrawer.OnDrawCancel += StopDraw;
        mSpriteRender = GetComponent<SpriteRenderer>();
        // The pencil stays hidden until the first draw starts.
        StopDraw();
    }

    public void DrawWithLength(float lengthTotal)
    {
        transform.position = mDrawer.lastdrawPos;

        // inkDrawed holds the total length from the previous call, so only newly drawn length
        // turns the pencil.
        float deltaLength = lengthTotal - inkDrawed;
        inkDrawed = lengthTotal;

        //thay đổi góc
        float da = speedAngle * deltaLength;
        float angle = transform.rotation.eulerAngles.z;
        // eulerAngles reads 0 to 360, so the angle is taken within half a turn of the origin,
        // e.g. -10 reads back as 350 and is -10 again here.
        angle = originAngle + Mathf.Repeat(angle - originAngle + 180, 360) - 180;
        
        // The angle bounces between originAngle minus and plus deltaAngle/2. With origin 30 and
        // range 30, it rises to 45, clamps there, then turns back down toward 15.
        if (isGrowAngle)
        {
            angle += da;
            if (angle > originAngle+deltaAngle/2)
            {
                isGrowAngle = false;
                angle = originAngle + deltaAngle / 2;
            }
        }
        else
        {
            angle -= da;
            if (angle < originAngle-deltaAngle/2)
            {
                isGrowAngle = true;
                angle = originAngle - deltaAngle/2;
            }
        }

        transform.rotation = Quaternion.Euler(0, 0, angle);

        // Once the drawer reaches its maximum length, the pencil turns half transparent, and
        // StartDraw restores full white.
        if (mDrawer.drawLength >= mDrawer.maxLength)
        {
            Color color = mSpriteRender.color;
            color.a = 0.5f;
            mSpriteRender.color = color;
        }
    }

    public void StartDraw()
    {
        transform.position = mDrawer.initdrawPos;
        transform.rotation = Quaternion.Euler(0, 0, originAngle);

        isDrawing = true;
        mSpriteRender.enabled = isDrawing;

        mSpriteRender.color = Color.white;
    }

    public void StopDraw()
    {
        isDrawing = false;
        mSpriteRender.enabled = isDrawing;
    }
}
