/*
 * Counts mouse-button releases and calls ResetInputAxes while a second release falls within 0.4
 * seconds of the last one; the count drops to zero once 0.4 seconds pass with no release.
 */
using UnityEngine;

public class DoubleClickChecker : MonoBehaviour
{
	private float m_ClickTime;
	private int m_TouchCount;
	private bool m_IsContinuousClickTime;

	private float m_DoubleClickTime = 0.4f;

	void Awake ()
	{
	}

	void Update ()
	{
		if (Input.GetMouseButtonUp (0)) {
			m_ClickTime = Time.time;
			m_TouchCount++;
		}
		m_IsContinuousClickTime = Time.time - m_ClickTime < m_DoubleClickTime;
		if (m_IsContinuousClickTime) {
			if (m_TouchCount > 1) {
				Input.ResetInputAxes ();
			}
		} else if(!m_IsContinuousClickTime) {
			m_TouchCount = 0;
		}
	}
}
