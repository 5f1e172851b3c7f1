/*
 * Full-size splash that stays opaque for one second, then lowers its Image alpha by one per second
 * and destroys itself at zero, about two seconds in all. Awake matches its size to SettingsOffset.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class TutorialSplash : MonoBehaviour
{
	private float m_Wait = 1.0f;
	private float m_Alpha = 1.0f;

	private void Awake()
	{
		RectTransform _OffsetRectTransform = GameObject.Find("SettingsOffset").GetComponent<RectTransform>();
		gameObject.GetComponent<RectTransform>().sizeDelta = _OffsetRectTransform.sizeDelta;
	}

	// Update is called once per frame
	void Update()
	{
		m_Wait -= Time.deltaTime;
		if (m_Wait > 0.0f) return; //すぐには消えない

		m_Alpha -= Time.deltaTime * 1.0f;
		Color _Color = gameObject.GetComponent<Image>().color;
		_Color.a = m_Alpha;
		gameObject.GetComponent<Image>().color = _Color;

		if (m_Alpha <= 0)
		{
			Destroy(gameObject,0.0f);
		}
	}
}
