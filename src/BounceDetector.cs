/*
 * Reports each collision with the ball to m_OnBounce, giving the first contact point with z set to
 * 0.
 */
using UnityEngine;

public class BounceDetector : MonoBehaviour {

	public System.Action<Vector3> m_OnBounce;

	void OnCollisionEnter2D(Collision2D collision)
	{
		if (collision.collider.CompareTag(GameTags.Ball))
		{
			ContactPoint2D contact = collision.GetContact(0);
			Vector3 pos = new Vector3(contact.point.x, contact.point.y, 0);
			if (m_OnBounce != null)
			{
				m_OnBounce(pos);
			}
		}
	}
}
