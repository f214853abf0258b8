/*
 * Logs the pointer position when a drag on this object ends; Start and Update are empty, so it
 * does nothing else.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ScrollSkinController : MonoBehaviour , IEndDragHandler
{


    public void OnEndDrag(PointerEventData eventData)
    {
        Vector2 dragEnd = eventData.position;
        Debug.Log("Scroll Drag end : " + dragEnd);
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
