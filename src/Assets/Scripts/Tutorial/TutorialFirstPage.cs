/*
 * Full-screen first tutorial page, sized in Awake to the settings canvas. The login button moves
 * the page off screen, removes the carousel, marks the tutorial as viewed and opens the login
 * screen. The start button disables both buttons and sets a flag, and Update then fades this page
 * and its named images until it destroys itself.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TutorialFirstPage : MonoBehaviour {

    bool    m_Fade      = false;
    float   m_Alpha     = 1.0f;

    void Awake() {
        var uiPivotRtrs = GameObject.Find("SettingsCanvas").GetComponent<RectTransform>();
        gameObject.GetComponent<RectTransform>().sizeDelta = uiPivotRtrs.sizeDelta;
    }

    public void LoginButton() {
        // Moved 10000 units up, out of view, rather than destroyed.
        gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, 10000.0f);
        Destroy(GameObject.Find("TotorialCarousel"));
        UserManager.setTutorialViewed(true);
        LinkManager.instance.launchActivity("magazinepocket://setting/register/login", true);
        CALLEVEL.FoxManager.finishTutorial();
    }

    public void StartButton() {
        m_Fade = true;
        // Both buttons are disabled so a second tap cannot act during the fade.
        GameObject.Find("TutorialLoginButton").GetComponent<Button>().enabled = false;
        GameObject.Find("TutorialStartButton").GetComponent<Button>().enabled = false;
        CALLEVEL.GAManager.instance.sendScreenView("017_tutorial_001");
    }
    
	void Update () {
        if ( m_Fade )
        {
            // Alpha falls by 5 per second, so the fade from 1 to 0 takes about 0.2 seconds.
            m_Alpha -= Time.deltaTime * 5.0f;

            SetAlpha( m_Alpha );

            if ( m_Alpha <= 0.0f )
            {
                Destroy( gameObject );
            }
        }
	}

    void SetAlpha( float Alpha )
    {
        // Applies m_Alpha, the same value Update passes in, to this image and to the three named
        // objects, which must still exist on every frame of the fade.
        Color color = gameObject.GetComponent<Image>().color;
        color.a = m_Alpha;
        gameObject.GetComponent<Image>().color = color;

        color = GameObject.Find("TutorialBgImage").GetComponent<Image>().color;
        color.a = m_Alpha;
        GameObject.Find("TutorialBgImage").GetComponent<Image>().color = color;

        color = GameObject.Find("TutorialLoginButton").GetComponent<Image>().color;
        color.a = m_Alpha;
        GameObject.Find("TutorialLoginButton").GetComponent<Image>().color = color;

        color = GameObject.Find("TutorialStartButton").GetComponent<Image>().color;
        color.a = m_Alpha;
        GameObject.Find("TutorialStartButton").GetComponent<Image>().color = color;
    }
}
