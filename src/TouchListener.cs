/*
 * Forwards each UI pointer click to the onClick delegate if one is assigned; with none set, the
 * click is dropped.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

public class TouchListener : MonoBehaviour, IPointerClickHandler {
    public Action<PointerEventData> onClick;
    #region IPointerClickHandler implementation
    public void OnPointerClick (PointerEventData eventData)
    {
        if (onClick != null) 
        {
            onClick.Invoke (eventData);
        }
    }
    #endregion
}
