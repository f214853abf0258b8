/*
 * Places child OrbitalController objects evenly on an arc of radius R around this object and
 * copies its motion settings into each one. UpdateOrbitans runs from Start and from inspector
 * edits. When the requested count mNumberOrbitan differs from the list, it rebuilds the children
 * from mPrefOrbitans at the end of the frame. Otherwise it re-reads the existing children,
 * re-places them and gives them one random planet sprite. AnimHide detaches the system, hides its
 * orbitals and destroys it after three seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class OrbitalSystem : MonoBehaviour
{
    public List<OrbitalController> mListOrbitans = new List<OrbitalController>();

    public int mNumberOrbitan;
    public OrbitalController mPrefOrbitans;
    public float R = 3;
    public float mStartAngle;
    public float mAngleSpeed = 90;

    public float angleSpeedMax = 90;
    public float angleSpeedMin = 10;
    public bool IsAngleGrow = true;
    public bool IsAngleVariant = false;
    public float angleSpeedVarient = 30;

    public float R_variant_speed = 1;
    public bool R_variant = false;

    public float mArchAngle = 360;

    public float R_Max = 1;
    public float R_Min = 0.5f;

    private void OnValidate()
    {
        UpdateOrbitans();
    }
    // Use this for initialization
    void Start()
    {
        UpdateOrbitans();
    }

    public void UpdateR()
    {
        // Copies the list size into the requested count so a later UpdateOrbitans does not
        // rebuild. It then pushes only the radius to the orbitals, without repositioning them.
        mNumberOrbitan = mListOrbitans.Count;

        for (int i = 0; i < mNumberOrbitan; i++)
        {
            mListOrbitans[i].R = R;
        }
    }

    public void UpdateOrbitans()
    {
        // mNumberOrbitan is the requested count, and a mismatch with the list, such as after an
        // inspector edit, triggers a full rebuild.
        if (mNumberOrbitan != mListOrbitans.Count)
        {
            LoadOrbitans();
            return;
        }

        DoUpdateOrbitans();
    }
    IEnumerator StartUpdateOrbitans()
    {
        yield return new WaitForEndOfFrame();
        DoUpdateOrbitans();
    }
    void DoUpdateOrbitans()
    {
        float deltaAngle = 0;
        mListOrbitans.Clear();
        // The list is refilled from the children that actually exist, so the count follows what is
        // present rather than what was requested.
        mListOrbitans.AddRange(gameObject.GetComponentsInChildren<OrbitalController>());
        mNumberOrbitan = mListOrbitans.Count;

        if (mNumberOrbitan > 0)
        {
            // Angle between neighbours: a 360 arch with 4 orbitals gives 90, placing them at
            // mStartAngle +0, +90, +180 and +270. A 180 arch with 4 gives 45, so the last one sits
            // at +135.
            deltaAngle = mArchAngle / mNumberOrbitan;
        }
        // Integer Random.Range excludes its upper bound, so id is 1 or 2, and every orbital gets
        // that same sprite.
        int id = UnityEngine.Random.Range(1, 3);
        string spritePath = "Prefabs/GamePlay/DunkShoot/Sprite/enemies/planets/planet_"+id;
        Sprite sprite = Resources.Load<Sprite>(spritePath);
        for (int i = 0; i < mNumberOrbitan; i++)
        {
            OrbitalController orbital = mListOrbitans[i];
            UpdateChildOrbitalValue(orbital);
            orbital.SetSprite(sprite);
            orbital.transform.localPosition = OrbitalController.GetPositionByAngle(R, mStartAngle + i * deltaAngle);
        }
    }

    public void ResetPosition()
    {
        transform.localPosition = Vector3.zero;
    }

    public void LoadOrbitans()
    {
        // Coroutines cannot start on an inactive object, so an inactive system keeps its old
        // children until this runs again while active.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        StartCoroutine(StartLoadOrbitans());
    }

    IEnumerator StartLoadOrbitans()
    {
        // The rebuild runs at the end of the frame, outside the OnValidate or Start call that
        // requested it.
        yield return new WaitForEndOfFrame();
        //Kiểm tra chắc chắn có add prefOrbitans không
        if (mPrefOrbitans != null)
        {
            //xóa các orbitans đi
            MyUtils.RemoveAllChildrenObject<OrbitalController>(gameObject);

            mListOrbitans.Clear();
            float deltaAngle = 0;

            if (mNumberOrbitan > 0)
            {
                deltaAngle = mArchAngle / mNumberOrbitan;
            }
            //clone các Orbital
            for (int i = 0; i < mNumberOrbitan; i++)
            {
                OrbitalController prefOrbitan = Instantiate(mPrefOrbitans);
                UpdateChildOrbitalValue(prefOrbitan);
                // Parenting first makes the arc position set next relative to this system.
                prefOrbitan.transform.parent = transform;
                prefOrbitan.transform.localPosition = OrbitalController.GetPositionByAngle(R, mStartAngle + i * deltaAngle);
                mListOrbitans.Add(prefOrbitan);
            }
        }
    }

    #region UPDATE STATE
    /// <summary>
    /// Copies every motion setting onto one orbital. R_variant_speed goes into speedVariantR and
    /// mAngleSpeed into angleSpeed.
    /// </summary>
    void UpdateChildOrbitalValue(OrbitalController ob)
    {
        ob.R = R;
        ob.R_variant = R_variant;
        ob.speedVariantR = R_variant_speed;
        ob.R_Max = R_Max;
        ob.R_Min = R_Min;
        ob.angleSpeed = mAngleSpeed;

        ob.angleSpeedMax = angleSpeedMax;
        ob.angleSpeedMin = angleSpeedMin;
        ob.IsAngleGrow = IsAngleGrow;
        ob.IsAngleVariant = IsAngleVariant;
        ob.angleSpeedVarient = angleSpeedVarient;
    }
    #endregion

    public void AnimHide()
    {
        //đưa vị trí hiện tại ra ngoài parant.
        Vector3 pos = transform.position;
        // Once detached, the system stays in the scene and is removed by its own three-second
        // timer, whatever happens to its former parent.
        transform.SetParent(null);

        Destroy(gameObject, 3);

        //khôi phục lại vị trí
        transform.position = pos;

        foreach (OrbitalController ob in mListOrbitans)
        {
            ob.HideTrail();
            ob.AnimHide();
        }
    }

    public void HideTrail()
    {
        //lụm hết trail lại thành 1 điểm.
        foreach (OrbitalController ob in mListOrbitans)
        {
            ob.HideTrail();
        }
    }

    public void ShowTrail()
    {
        foreach (OrbitalController ob in mListOrbitans)
        {
            ob.ShowTrail();
        }
    }
}
