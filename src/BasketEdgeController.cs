/*
 * Forwards a ball's collision with this rim edge to m_OnCollisionWithEdge, passing the first
 * contact point with z set to 0.
 */
using UnityEngine;

public class BasketEdgeController : MonoBehaviour
{

	public System.Action<Vector3> m_OnCollisionWithEdge;

	void OnCollisionEnter2D(Collision2D collision)
	{
		if (collision.collider.CompareTag(GameTags.Ball))
		{
			ContactPoint2D contact = collision.GetContact(0);
			Vector3 pos = new Vector3(contact.point.x, contact.point.y, 0);
			if (m_OnCollisionWithEdge != null)
			{
				m_OnCollisionWithEdge(pos);
			}
		}
	}

}
