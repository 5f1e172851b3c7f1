/*
 * Tutorial screen that collects a birth year through a generated carousel and a gender through two
 * toggles, then ends the tutorial. Start builds the year carousel and attaches analytics events to
 * the toggles. CompleteButton or SkipButton starts ProcessNext just once. ProcessNext shows the
 * splash, waits on the recommendation request, marks the tutorial as viewed and navigates onward.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System;
using CALLEVEL;

public class TutorialSelect : MonoBehaviour
{
	/// <summary>
	/// Either button sets this flag, so a later press of either one cannot start ProcessNext again.
	/// </summary>
	private bool m_Finish = false;

	private void Awake()
	{
	}

	// Use this for initialization
	void Start()
	{
		//年選択
		{
			GameObject _OrgObject = GameObject.Find("YearSelectImage");
			Vector2 _Size = _OrgObject.GetComponent<RectTransform>().rect.size;
			Vector2 _Position = _OrgObject.GetComponent<RectTransform>().anchoredPosition;
			List<string> _Message = new List<string>();
			// Years are listed from the current year down to 1900, giving Diff+1 entries. Index k
			// is the current year minus k.
			int _Diff = DateTime.Now.Year - 1900;
			for (int i = _Diff; i >= 0 ; i--)
			{
				_Message.Add((1900 + i) + "年");
			}

			Transform _CarouselObj =  PrefabUtil.Create("prefab/Carousel", gameObject.transform, false);
			Carousel _YearCarousel = _CarouselObj.GetComponent<Carousel>();
			_YearCarousel.name = "TotorialYearCarousel";
			_YearCarousel.m_Mode = Carousel.MODE.NOLOOP_BOTTOMSIDE;
			_YearCarousel.m_Indicator = false;
			_YearCarousel.m_Fade = true;
			// Because the list is descending, index (current year − 1990) is the entry for 1990.
			_YearCarousel.m_DefaultIndex = DateTime.Now.Year - 1990;
			_YearCarousel.m_Cursor = true;
			_YearCarousel.m_PropagateCarousel = GameObject.Find("TotorialCarousel").GetComponent<Carousel>();
			_YearCarousel.LoadTexts(_Message, new Color(0,0,0), 70, 60);
			_YearCarousel.SetPosition(_Position.x, _Position.y);
			_YearCarousel.SetSize(_Size.x, _Size.y);
			//要素黒で飲まれないように
			_CarouselObj.GetComponent<Image>().color = new Color(255,255,255,255);
		}

		//性別選択
		{
			//男
			Toggle _MaleTog = GameObject.Find("MaleToggle").GetComponent<Toggle>();
			_MaleTog.onValueChanged.AddListener( (bool sw) => 
				{
					if (sw) {
						// Events are sent only when a toggle turns on, not when it turns off.
						CALLEVEL.GAManager.instance.sendEvent("017_tutorial_gender_man");
					}
				}
			);

			//女
			Toggle _FemaleTog = GameObject.Find("FemaleToggle").GetComponent<Toggle>();
			_FemaleTog.onValueChanged.AddListener( (bool sw) => 
				{
					if (sw) {
						CALLEVEL.GAManager.instance.sendEvent("017_tutorial_gender_woman");
					}
				}
			);
		}
	}

	//チュートリアル終了、スタート画面に遷移
	public void CompleteButton()
	{
		if (m_Finish) return;

		//トグル切り替えのイベントが送られないように、リスナーをクリアする。
		GameObject.Find("MaleToggle").GetComponent<Toggle>().onValueChanged.RemoveAllListeners();
		GameObject.Find("FemaleToggle").GetComponent<Toggle>().onValueChanged.RemoveAllListeners();

		GAManager.instance.sendEvent("017_tutorial_end");

		// Subtracting the selected index from the current year gives back the chosen year. For
		// example, index 0 is the current year and index 3 is three years earlier.
		int _Diff = GameObject.Find("TotorialYearCarousel").GetComponent<Carousel>().m_SelectedIndex;
		bool _Male = GameObject.Find("MaleToggle").GetComponent<Toggle>().isOn;
		this.StartCoroutine(ProcessNext(DateTime.Now.Year - _Diff, _Male));
		m_Finish = true;
	}

	//チュートリアルスキップ、スタート画面に遷移
	public void SkipButton()
	{
		if (m_Finish) return;
		// Skipping sends the defaults 1990 and male, and 1990 is also the year the carousel starts
		// on.
		StartCoroutine(ProcessNext(1990, true));
		m_Finish = true;
	}

	IEnumerator ProcessNext(int Year, bool Male)
	{
		// The splash is looked up two levels above this object and shown only if it exists.
		Transform _Splash = gameObject.transform.parent.parent.Find("TutorialSplash");
		if (_Splash != null)
		{
			_Splash.gameObject.SetActive(true);
		}

		// Male maps to 1 and female to 2. The connection is disposed once the yield resumes.
		using (TutorialRecommendConnection con = new TutorialRecommendConnection(Year, Male ? 1 : 2))
		{
			yield return con;
		}

		UserManager.setTutorialViewed(true);
		string url = "magazinepocket://first_episode/" ;
		LinkManager.instance.launchActivity(url, true);

		CALLEVEL.FoxManager.finishTutorial();

		Destroy( GameObject.Find("TotorialCarousel") );
	}
}
