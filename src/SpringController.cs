/*
 * Stretches the object vertically when a dynamic rigidbody enters its trigger: Y scale goes to 1.3
 * over 0.1 s and back to 1 over 0.1 s. isPunching blocks new punches until the sequence's final
 * callback clears it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SpringController : MonoBehaviour
{
    public bool isPunching;

    public void AnimPunch()
    {
        if (isPunching)
        {
            return;
        }

        isPunching = true;
        DOTween.Kill(this);
        Sequence seq = DOTween.Sequence();
        seq.Append(transform.DOScaleY(1.3f, 0.1f));
        seq.Append(transform.DOScaleY(1f, 0.1f));
        seq.AppendCallback(() => { isPunching = false; });
        seq.Play();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.attachedRigidbody != null
            && collision.attachedRigidbody.bodyType == RigidbodyType2D.Dynamic)
        {
            AnimPunch();
        }
    }
}
