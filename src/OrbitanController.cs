/*
 * Groups the OrbitalSystem components under this object and forwards commands to them. The list is
 * filled from children on Start. ReloadSystems refills it and also asks each system to rebuild its
 * orbitals. AnimHide hides every system and destroys this object after three seconds. HideTrail
 * and ShowTrail skip entries whose systems were already destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class OrbitanController : MonoBehaviour
{
    public List<OrbitalSystem> mListOrbitans = new List<OrbitalSystem>();

	// Use this for initialization
	void Start ()
    {
        LoadOrbitans();
    }

    public void LoadOrbitans()
    {
        mListOrbitans.Clear();
        // GetComponentsInChildren also returns a system on this object itself and leaves out
        // inactive ones.
        mListOrbitans.AddRange(GetComponentsInChildren<OrbitalSystem>());
    }

    public void ReloadSystems()
    {
        //Tìm lại các systems.
        LoadOrbitans();

        //Load lại hành tinh của từng systems.
        foreach(var sys in mListOrbitans)
        {
            sys.LoadOrbitans();
        }
    }
	
    #region Animation
    public void AnimHide()
    {
        foreach (OrbitalSystem sys in mListOrbitans)
        {
            sys.AnimHide();
        }
        Destroy(gameObject, 3);
    }
    #endregion

    #region Trail logic
    public void HideTrail()
    {
        //lụm hết trail lại thành 1 điểm.
        foreach (OrbitalSystem sys in mListOrbitans)
        {
            if (sys != null)
            sys.HideTrail();
        }
    }

    public void ShowTrail()
    {
        foreach (OrbitalSystem sys in mListOrbitans)
        {
            if (sys != null)
            sys.ShowTrail();
        }
    }
    #endregion
}
