/*
 * Spins a wheel in two half-turn tweens while keeping its icons counter-rotated. Each Update
 * copies the icons' parent rotation with z negated onto every icon. TweenFinished swaps the tween
 * between 0→180 and 180→360 degrees and restarts it.
 */
using UnityEngine;

public class AffinityWheel : MonoBehaviour {
    public TweenRotation m_tween;
    public GameObject[] m_affinityIcons;
    public GameObject[] m_arrowIcons;
    private bool m_firstHalf = true;

    public void Update() {
        // If we need to counter rotate, do it here.
        Vector3 newangles = m_affinityIcons[0].transform.parent.eulerAngles;
        // Negating z cancels the parent's spin about z, so the icons keep their facing as the
        // wheel turns.
        newangles.z *= -1;
        for (int i = 0; i < m_affinityIcons.Length; ++i ) {
            m_affinityIcons[i].transform.localEulerAngles = newangles;
        }
    }

    public void TweenFinished() {
        // m_firstHalf starts true, so the first finished tween sets up the 180→360 half.
        m_firstHalf = !m_firstHalf;
        if (m_firstHalf) {
            m_tween.from = Vector3.zero;
            m_tween.to = new Vector3(0.0f, 0.0f, 180.0f);
        }
        else {
            m_tween.from = new Vector3(0.0f, 0.0f, 180.0f);
            m_tween.to = new Vector3(0.0f, 0.0f, 360.0f);
        }
        m_tween.ResetToBeginning();
        m_tween.enabled = true;
    }
}
