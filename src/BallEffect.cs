/*
 * Owns the visual and audio feedback of one skin. UpdateEffect maps the combo count to one of
 * three tiers of particle and trail groups, swaps two UI images, and fires collision particles at
 * tier 3. LoadEffect gathers lightning bolts already in the scene, or spawns max_number_line of
 * them, and attaches m_BoltJump to the ball. The bolt coroutines turn ManualMode off for a fixed
 * time and then back on. ResetTrail and ResumeTrail share m_ResetTrails to hide the trails for 0.1
 * s around a teleport.
 */
using DigitalRuby.LightningBolt;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BallEffect : MonoBehaviour {
    /// <summary>
    /// Holds the last count given to UpdateEffect. It gates the jump particles, the jump bolt and
    /// the dunk effect.
    /// </summary>
    public int m_ComboCount;   
    public GameObject m_Combo1;
    public GameObject m_Combo2;
    public GameObject m_Combo3;
    public GameObject m_JumpEffect;
    public GameObject m_CollisionEffect;
    public Image m_ImgChao;
    public Image m_ImgNormal;
    // Bolt
    public LightningBoltScript m_BoltPrefabs;
    public LightningBoltScript m_BoltJump;
    /// <summary>
    /// Serves as both the spawn count and the loop bound in DoStartBoltEffect, so m_ListBolt needs
    /// at least this many entries.
    /// </summary>
    public int max_number_line = 5;
    public List<LightningBoltScript> m_ListBolt = new List<LightningBoltScript>();
    public GameObject m_Ground;
    // The trails that ResetTrail switched off, which ResumeTrail switches back on.
    private List<TrailRenderer> m_ResetTrails = new List<TrailRenderer>();

    #region Methods
    void Start() {
        
	}

    /// <summary>
    /// Bolts only load when a prefab is set. Bolts already in the scene, other than Bolt_Jump, are
    /// reused instead of spawning more.
    /// </summary>
    public void LoadEffect() {
        if(m_BoltPrefabs != null) {
            m_ListBolt.Clear();
            LightningBoltScript[] bScripts = FindObjectsOfType<LightningBoltScript>();
            if (bScripts.Length > 0) {
                foreach (LightningBoltScript script in bScripts) {
                    if (script.name.Equals("Bolt_Jump")) continue;
                    m_ListBolt.Add(script);
                }
            }
            
            if (m_ListBolt.Count == 0) {
                for (int i = 0; i < max_number_line; i++) {
                    LightningBoltScript bolt = Instantiate(m_BoltPrefabs);
                    m_ListBolt.Add(bolt);
                    // Fresh bolts start in manual mode until a bolt effect releases them.
                    bolt.ManualMode = true;
                }
            }
            //Bolt Jump
            if(m_BoltJump != null) {                
                m_BoltJump.StartObject = this.gameObject;
                m_BoltJump.ManualMode = true;
            }
        }
        m_Ground = GameObject.Find("Ground");
    }

    /// <summary>
    /// Exactly one tier is switched on. For example, count 2 starts m_Combo2 and stops 1 and 3,
    /// while 0 or less stops all three. m_ImgChao shows only at tier 3.
    /// </summary>
    public void UpdateEffect(int comboCount) {
        m_ComboCount = comboCount;
        if (m_ComboCount >= 3) {
            StopEffect(m_Combo1);
            StopEffect(m_Combo2);
            StartEffect(m_Combo3);
            if (m_ImgChao != null) m_ImgChao.enabled = true;
            if(m_ImgNormal != null) m_ImgNormal.enabled = false;
            StartDunkEffect();
        }
        else if (m_ComboCount >= 2) {
            StopEffect(m_Combo1);
            StartEffect(m_Combo2);
            StopEffect(m_Combo3);
            if (m_ImgChao != null) m_ImgChao.enabled = false;
            if (m_ImgNormal != null) m_ImgNormal.enabled = true;
        }
        else if (m_ComboCount >= 1) {
            StartEffect(m_Combo1);
            StopEffect(m_Combo2);
            StopEffect(m_Combo3);
            if (m_ImgChao != null) m_ImgChao.enabled = false;
            if (m_ImgNormal != null) m_ImgNormal.enabled = true;
        }
        else {
            StopEffect(m_Combo1);
            StopEffect(m_Combo2);
            StopEffect(m_Combo3);
            if (m_ImgChao != null) m_ImgChao.enabled = false;
            if (m_ImgNormal != null) m_ImgNormal.enabled = true;
        }
    }
    
    /// <summary>
    /// Plays every particle system and enables every trail under the group. combo must not be null.
    /// </summary>
    private void StartEffect(GameObject combo) {
        ParticleSystem[] partilces = combo.GetComponentsInChildren<ParticleSystem>();
        foreach(ParticleSystem particle in partilces) {
            particle.Play();
        }
        TrailRenderer[] trails = combo.GetComponentsInChildren<TrailRenderer>();
        foreach (TrailRenderer trail in trails) {
            trail.enabled = true;
        }
    }

    private void StopEffect(GameObject combo) {
        // Stopping a tier cancels a pending ResumeTrail and forgets the hidden trails, so a tier
        // stopped during the 0.1 s gap stays off. Any tier started next re-enables its own trails.
        CancelInvoke("ResumeTrail");
        m_ResetTrails.Clear();
        ParticleSystem[] partilces = combo.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem particle in partilces) {
            particle.Stop();
        }
        TrailRenderer[] trails = combo.GetComponentsInChildren<TrailRenderer>();
        foreach (TrailRenderer trail in trails) {
            trail.enabled = false;
        }
    }

    /// <summary>
    /// Only trails that are currently enabled are hidden, cleared and remembered. A second call
    /// within 0.1 s finds them already off, and the first resume brings them all back.
    /// </summary>
    public void ResetTrail() {
        TrailRenderer[] trails = this.GetComponentsInChildren<TrailRenderer>();
        if (trails.Length <= 0) return;
        foreach (TrailRenderer trail in trails) {
            // A disabled trail (a stopped tier's) is skipped and stays off.
            if (!trail.enabled) continue;
            trail.enabled = false;
            trail.Clear();
            m_ResetTrails.Add(trail);
        }
        Invoke("ResumeTrail", 0.1f);
    }

    private void ResumeTrail() {
        foreach (TrailRenderer trail in m_ResetTrails) {
            trail.enabled = true;
            // Clearing again on resume drops any points recorded while the trail was hidden.
            trail.Clear();
        }
        m_ResetTrails.Clear();
    }

    public void StartJumpEffect() {
        StartJumpSound();
        // The jump bolt stays unlocked for 0.5 s per jump.
        StartBoltJumpEffect(0.5f);
        StartJumpParticle();        
    }

    private void StartJumpParticle() { //when dunk
		if(m_ComboCount < 3) return;
        if (m_JumpEffect == null) return;
        ParticleSystem[] partilces = m_JumpEffect.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem particle in partilces) {
            particle.Play();
        }
    }

    private void StartJumpSound() {
        if(m_ComboCount>1)
            SoundManager.getInstance().PlaySound(SoundConfig.sfx_jump);
        else
            SoundManager.getInstance().PlaySound(SoundConfig.sfx_jump);
    }

    public void StartBoltJumpEffect(float time) {
        if (m_BoltJump == null) return;
		// The jump bolt only fires from combo 2 upward.
		if(m_ComboCount <= 1) return;
        // Started by name, so stopping by name ends an earlier run before it switches manual mode
        // back on early.
        StopCoroutine("DoStartBoltJumpEffect");
        StartCoroutine("DoStartBoltJumpEffect", time);
    }

    /// <summary>
    /// With time 0.5, the bolt is released, waits half a second and is then locked again.
    /// </summary>
    public IEnumerator DoStartBoltJumpEffect(float time) {
        m_BoltJump.ManualMode = false;
        yield return new WaitForSeconds(time);
        m_BoltJump.ManualMode = true;
    }

    public void StartDunkEffect() {
        if (m_ComboCount < 3) return;
        if (m_CollisionEffect == null) return;
        ParticleSystem[] partilces = m_CollisionEffect.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem particle in partilces) {
            particle.Play();
        }
    }

    public void StartBoltEffect() {
        StartBoltEffect(this.gameObject.transform.position);
    }

    public void StartBoltEffect(Vector3 pos) {
        // An empty list means LoadEffect found or made no bolts, so neither sound nor bolts play.
        if (m_ListBolt.Count > 0) {
            SoundManager.getInstance().PlaySound(SoundConfig.sfx_thunder);
            StartCoroutine(DoStartBoltEffect(pos));
        }
    }
    
    public IEnumerator DoStartBoltEffect(Vector3 pos) {
        for (int i = 0; i < max_number_line; i++) {
            LightningBoltScript bolt = m_ListBolt[i];
            // Every bolt is moved to pos with z forced to 0. For pos (3, 5, -1), each bolt sits at
            // (3, 5, 0) for 0.8 s.
            bolt.transform.position = new Vector3(pos.x, pos.y, 0);
            bolt.ManualMode = false;           
        }
        yield return new WaitForSeconds(0.8f);
        for (int i = 0; i < max_number_line; i++) {
            LightningBoltScript bolt = m_ListBolt[i];
            // On relock, each bolt keeps its current height but is put back at pos.x.
            bolt.transform.position = new Vector3(pos.x, bolt.transform.position.y, 0);            
            bolt.ManualMode = true;
        }
    }
    #endregion
}
