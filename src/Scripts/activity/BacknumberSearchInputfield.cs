/*
 * Handles presses on the back-number search field. Pointer down and click both go through
 * LinkManager.DoubleClickCheck, whose delegate sets ignoreHiddenStatusbar and sends an analytics
 * event.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BacknumberSearchInputfield : MonoBehaviour, IPointerDownHandler, IPointerClickHandler
{
    public void OnPointerDown(PointerEventData e)
    {
        this.clickInputField("Down");
    }

    public void OnPointerClick(PointerEventData e)
    {
        this.clickInputField("Click");
    }

    private void clickInputField(string stat)
    {
        LinkManager.DoubleClickCheck(delegate {
            LinkManager.ignoreHiddenStatusbar = true;
            CALLEVEL.GAManager.instance.sendEvent("004_backnumber_50onsearch");
        });
    }
}
